/*
 * Builds a frame-animated 2D sprite from XML, where frames are sets of image parts with local
 * transforms and animations list frame indices. Callers select animations with ChangeAnim, step
 * them with NextFrame or NextFrameLoop, and call Render with a parent matrix. Clone makes sprites
 * that share the parsed data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Xml.Linq;
using Core;

namespace Scene {
	public class Sprite2D : IComparable<Sprite2D> {
		// cd group 预制缓存
		public Rect[][] cdGroups;

		public class Part {
			public Image2D image;
			public Matrix4x4 trans;
		}

		public class Frame {
			public Part[] parts;
		}

		public class Anim {
			public string name;

			public Frame[] frames;
		}

		/// <summary>
		/// Keyed by animation name; when the XML repeats a name, the first one is kept.
		/// </summary>
		public Dictionary<string, Anim> anims = new Dictionary<string, Anim>();

		public int id;
		public string name;

		public Anim curAnim;
		public int curFrame;

		public int extra;

		public Vector2 pos;
		public Vector2 scale = Vector2.one;
		public bool mirrored = false;
		public float rotation = 0;

		public Color color = Color.white;
		public bool mouseEnabled = true;
		public bool visible = true;

		// 每帧渲染记录下的深度值
		public float zStart, zEnd;

		public Sprite2D() {
		}

		// 用xml数据初始化
		public Sprite2D(XElement xml, Dictionary<int, Image2D> imageCache) {
			id = xml.Element("ID").Int32Value();
			name = xml.Element("Name").StringValue();

			var framesXml = xml.Element("Frames");
			List<Frame> frames = new List<Frame>();
			foreach (var frameXml in framesXml.Elements("Frame")) {
				Frame frame = new Frame();
				List<Part> parts = new List<Part>();
				foreach (var partXml in frameXml.Elements("Part")) {
					Part part = new Part();
					// Throws if the image id is missing, so imageCache must be filled first.
					part.image = imageCache[partXml.Element("Image").Int32Value()];
					var trs = partXml.Element("TRS").SingleArrayValue();
					// The TRS array holds x, y, the Y and Z Euler angles, then x and y scale.
					Matrix4x4 trans = Matrix4x4.TRS(new Vector3(trs[0], trs[1], 0), Quaternion.Euler(0, trs[2], trs[3]), new Vector3(trs[4], trs[5], 1));
					// The offset is applied before the part transform, so a 64x32 image spans
					// (-32,-16) to (32,16) around the part's origin.
					trans = trans * Matrix4x4.TRS(new Vector3(-part.image.width / 2f, -part.image.height / 2f, 0), Quaternion.identity, Vector3.one); // 为了让绘制正好只在贴图一半以后，所以做一个偏移
					part.trans = trans;
					parts.Add(part);
				}
				frame.parts = parts.ToArray();
				frames.Add(frame);
			}

			var animsXml = xml.Element("Anims");
			string firstAnimName = null;
			foreach (var animXml in animsXml.Elements("Anim")) {
				Anim anim = new Anim();
				anim.name = animXml.Element("Name").StringValue();
				if (firstAnimName == null) {
					firstAnimName = anim.name;
				}
				var animFramesList = new List<Frame>();
				var animFramesXml = animXml.Element("Frames").Int32ArrayValue();
				foreach (var i in animFramesXml) {
					// Frames are shared by reference across animations; an index outside the frame
					// list throws.
					animFramesList.Add(frames[i]);
				}
				anim.frames = animFramesList.ToArray();
				if (!anims.ContainsKey(anim.name)) {
					anims.Add(anim.name, anim);
				}
			}

			var cdGroupsXml = xml.Element("CDGroups");
			List<Rect[]> cdGroupsList = new List<Rect[]>();
			foreach (var cdGroupXml in cdGroupsXml.Elements("CDGroup")) {
				List<Rect> cds = new List<Rect>();
				foreach (var cdXml in cdGroupXml.Elements("CD")) {
					cds.Add(cdXml.RectValue());
				}
				cdGroupsList.Add(cds.ToArray());
			}
			cdGroups = cdGroupsList.ToArray();
			if (firstAnimName != null) {
				// The first Anim in the XML starts at frame 0; with none, curAnim stays null and
				// Render draws nothing.
				curAnim = anims[firstAnimName];
			}
		}
		
		public float Alpha {
			get { return color.a; }
			set { color.a = value; }
		}
		
		public float X {
			get { return pos.x; }
			set { pos.x = value; }
		}

		public float Y {
			get { return pos.y; }
			set { pos.y = value; }
		}

		/// <summary>
		/// Returns an empty Rect when either index is too large; otherwise the stored rect goes
		/// through Offset with the sprite position.
		/// </summary>
		public Rect GetCDofWorld(int gi, int i) {
			if (gi >= cdGroups.Length || i >= cdGroups[gi].Length) {
				return new Rect();
			}
			return cdGroups[gi][i].Offset(this.pos);
		}

		/// <summary>
		/// Clamps at the last frame: with 3 frames, a call from frame 1 returns false, and every
		/// later call returns true.
		/// </summary>
		public bool NextFrame() {
			curFrame++;
			if (curFrame >= curAnim.frames.Length) {
				curFrame = curAnim.frames.Length - 1;
				return true;
			} else {
				return false;
			}
		}

		public void NextFrameLoop() {
			curFrame++;
			if (curFrame >= curAnim.frames.Length) {
				curFrame = 0;
			}
		}

		/// <summary>
		/// Re-selecting the current animation keeps curFrame; an unknown name changes nothing.
		/// </summary>
		public void ChangeAnim(string str) {
			if (curAnim != null && curAnim.name == str) {
				return;
			}
			Anim targetAnim;
			if (anims.TryGetValue(str, out targetAnim)) {
				this.curAnim = targetAnim;
				this.curFrame = 0;
			}
		}
		
		public virtual void Render(Matrix4x4 m) {
			if (!visible) {
				return;
			}

			if (curAnim == null) {
				return;
			}

			if (curFrame < 0 || curFrame >= curAnim.frames.Length) {
				return;
			}

			var frame = curAnim.frames[curFrame];
			// Position is truncated to whole units, and the sprite matrix sits between the parent
			// matrix and each part's own transform.
			var trans = m * Matrix4x4.TRS(new Vector3((int)pos.x, (int)pos.y), Quaternion.Euler(0, (mirrored ? 180 : 0), rotation * Mathf.Rad2Deg), new Vector3(scale.x, scale.y, 1)); // 这里不明白为什么，绕y轴旋转180度等于mirrored，绕z轴角度设置直接转为角度制
			zStart = Image2D.zBuffer;
			foreach (var part in frame.parts) {
				part.image.Draw(trans * part.trans, color);
			}
			zEnd = Image2D.zBuffer;
		}

		public Sprite2D Clone() {
			var sprite = new Sprite2D();
			sprite.CloneForm(this);
			return sprite;
		}

		/// <summary>
		/// 复制形态和渲染属性（会共用动画和贴图）
		/// </summary>
		public Sprite2D CloneForm(Sprite2D spr) {
			// pos, scale, mirrored, rotation and color are not copied, so a clone starts at their
			// defaults.
			this.anims = spr.anims;
			this.id = spr.id;
			this.name = spr.name;
			this.curAnim = spr.curAnim;
			this.curFrame = spr.curFrame;
			this.extra = spr.extra;
			this.cdGroups = spr.cdGroups;
			this.visible = spr.visible;
			this.mouseEnabled = spr.mouseEnabled;
			return this;
		}

		public int CompareTo(Sprite2D other) {
			if (other == null) {
				return 0;
			}
			// Orders by ascending Y; the difference is truncated, so Y values 10.7 and 10.2
			// compare as equal.
			return (int)(this.Y - other.Y);
		}
	}
}
