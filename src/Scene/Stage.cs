/*
 * Loads a stage's resources from Unity Resources XML and draws its maps. A global config, parsed
 * once, maps texture, image and sprite ids to paths, sizes and source rects. Each LoadStage call
 * evicts cached materials, images and sprites the new stage does not list, builds the missing ones
 * in dependency order, then builds the maps and resets the camera. Render draws every map through
 * the camera and needs a prior LoadStage, since maps starts null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Xml.Linq;
using Core;

namespace Scene {
	/**
	 * 场景管理类
	 */
	public class Stage {
		/// <summary>
		/// Id-keyed tables parsed from the config XML; a repeated ID throws from Dictionary.Add.
		/// </summary>
		public class Config {
			public struct TextureData {
				public int id;
				public string path;
				public Vector2 size;

				public TextureData(XElement xml) {
					this.id = xml.Element("ID").Int32Value();
					this.path = xml.Element("Path").StringValue();
					this.size = xml.Element("Size").Vector2Value();
				}
			}

			public struct ImageData {
				public int id;
				public int textureID;
				public Rect srcRect;
				public bool alpha;

				public ImageData(XElement xml) {
					this.id = xml.Element("ID").Int32Value();
					this.textureID = xml.Element("Texture").Int32Value();
					this.srcRect = xml.Element("Rect").RectValue();
					this.alpha = xml.Element("Alpha").BooleanValue();
				}
			}

			public struct SpriteData {
				public int id;
				public string path;

				public SpriteData(XElement xml) {
					this.id = xml.Element("ID").Int32Value();
					this.path = xml.Element("Path").StringValue();
				}
			}

			public Dictionary<int, TextureData> textureData;
			public Dictionary<int, ImageData> imageData;
			public Dictionary<int, SpriteData> spriteData;

			public Config(XElement xml) {
				this.textureData = new Dictionary<int, TextureData>();
				this.imageData = new Dictionary<int, ImageData>();
				this.spriteData = new Dictionary<int, SpriteData>();
				foreach (var textureXml in xml.Element("Textures").Elements("Texture")) {
					var textureData = new TextureData(textureXml);
					this.textureData.Add(textureData.id, textureData);
				}
				foreach (var imageXml in xml.Element("Images").Elements("Image")) {
					var imageData = new ImageData(imageXml);
					this.imageData.Add(imageData.id, imageData);
				}
				foreach (var spriteXml in xml.Element("Sprites").Elements("Sprite")) {
					var spriteData = new SpriteData(spriteXml);
					this.spriteData.Add(spriteData.id, spriteData);
				}
			}
		}

		public Config config;

		public Camera2D camera;

		public Map[] maps;
		public Map map;
		public string name;
		public int worldWidth, worldHeight;
		// 使用缓存，可以节省加载时间，但是要留心不同关卡同id资源的冲突
		private Dictionary<int, MultiMaterial> materialCache = new Dictionary<int, MultiMaterial>();
		private Dictionary<int, Image2D> imageCache = new Dictionary<int, Image2D>();
		private Dictionary<int, Sprite2D> spriteCache = new Dictionary<int, Sprite2D>();

		/// <summary>
		/// Maps sprite names to the cached Sprite2D instances themselves, not copies; rebuilt on
		/// every LoadStage.
		/// </summary>
		public Dictionary<string, Sprite2D> spriteSeeds = new Dictionary<string, Sprite2D>();

		public Stage() {
			camera = new Camera2D(this);
		}

		public void LoadStage(string root, string stageName) {
			if (this.config == null) {
				// The config is read only on the first call, so a different root later does not
				// reload it.
				this.config = new Config(XElement.Parse(((TextAsset)Resources.Load(root + "/config")).text.Trim()));
			}
			
			XElement xml = XElement.Parse(((TextAsset)Resources.Load(root + "/stages/" + stageName)).text.Trim());
			this.name = xml.Element("Name").StringValue();
			var textureSet = new HashSet<int>(xml.Element("Textures").Int32ArrayValue());
			var imageSet = new HashSet<int>(xml.Element("Images").Int32ArrayValue());
			var spriteSet = new HashSet<int>(xml.Element("SpriteSeeds").Int32ArrayValue());
			this.maps = null;
			this.spriteSeeds.Clear();
			
			// 清空非本关资源
			// 1. 清空多余的material
			var removeKeys = new List<int>();
			// Keys are gathered first and removed afterwards because a Dictionary cannot be
			// modified while its keys are enumerated.
			foreach (int key in materialCache.Keys) {
				if (!textureSet.Contains(key)) {
					removeKeys.Add(key);
				}
			}
			foreach (int key in removeKeys) {
				materialCache.Remove(key);
			}
			
			// 2. 清空多余的图像定义
			removeKeys.Clear();
			foreach (int key in imageCache.Keys) {
				if (!imageSet.Contains(key)) {
					removeKeys.Add(key);
				}
			}
			foreach (int key in removeKeys) {
				imageCache.Remove(key);
			}
			
			// 3. 清空多余的精灵
			removeKeys.Clear();
			foreach (int key in spriteCache.Keys) {
				if (!spriteSet.Contains(key)) {
					removeKeys.Add(key);
				}
			}
			foreach (int key in removeKeys) {
				spriteCache.Remove(key);
			}

			// Materials must be built before images and images before sprites, since each step
			// reads the cache filled by the previous one; an image whose texture id is not in this
			// stage's Textures list throws.
			foreach (var textureId in textureSet) {
				if (!materialCache.ContainsKey(textureId)) {
					var textureData = config.textureData[textureId];
					materialCache.Add(textureId, new MultiMaterial((Texture)Resources.Load(textureData.path), (int)textureData.size.x, (int)textureData.size.y));
				}
			}
			foreach (var imageID in imageSet) {
				if (!imageCache.ContainsKey(imageID)) {
					var imageData = config.imageData[imageID];
					imageCache.Add(imageID, new Image2D(this.materialCache[imageData.textureID], new Rect(imageData.srcRect.x, imageData.srcRect.y, imageData.srcRect.width, imageData.srcRect.height), imageData.alpha));
				}
			}

			foreach (var spriteId in spriteSet) {
				if (!spriteCache.ContainsKey(spriteId)) {
					// Each sprite is parsed from its own XML file, found through the config's
					// sprite path.
					spriteCache.Add(spriteId, new Sprite2D(XElement.Parse(((TextAsset)Resources.Load(config.spriteData[spriteId].path)).text.Trim()), this.imageCache));
				}
			}

			// ==========================================================

			foreach (var sprite in this.spriteCache.Values) {
				// Add throws if two loaded sprites share a name.
				this.spriteSeeds.Add(sprite.name, sprite);
			}

			var maps = new List<Map>();
			foreach (var mapxml in xml.Element("Maps").Elements("Map")) {
				var map = new Map(mapxml, this.imageCache, this.spriteCache);
				maps.Add(map);
			}
			this.maps = maps.ToArray();
			// With no Map elements, map and the world size keep their values from the previous
			// stage.
			if (this.maps.Length > 0) {
				this.map = this.maps[0];
				worldWidth = map.width;
				worldHeight = map.height;
			}

			this.camera.SetPos(0, 0);
		}
		
		/** 绘制每一帧 */
		public virtual void Render() {
			var camera = this.camera.Trans;
			var rect = this.camera.WorldRect;
			// Maps are drawn in XML order with the same camera matrix and visible world rect.
			foreach (var map in this.maps) {
				map.Render(camera, rect);
			}
		}
	}
}
