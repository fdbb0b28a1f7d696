/*
 * Holds one tiled map section: a grid of tile indices into an image array plus a list of
 * positioned sprites, built from XML through image and sprite caches keyed by ID. Render draws
 * only the tiles overlapping a clip rectangle and the sprites near it, and records those sprites
 * in spritesInCamera for that frame. Clone gives a copy that shares the tile data but has its own
 * sprite list.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Scene 
{
	public class Map
	{
		public Core.Image2D[] tiles = null;
		
		public int x = 0;
		public int y = 0;	
		public int gridWidth = 0;
		public int gridHeight = 0;
		public int gridCountX = 0;
		public int gridCountY = 0;
		/// <summary>
		/// Pixel size of the whole map; Render intersects this with the clip before drawing
		/// anything.
		/// </summary>
		public int width = 0;
		public int height = 0;
		/// <summary>
		/// Column-major: the cell at column tx and row ty is at tx * gridCountY + ty, and a
		/// negative value marks an empty cell.
		/// </summary>
		public int[] grids = null;	
		public List<Sprite2D> sprites = null;
		/// <summary>
		/// Cleared and refilled on every Render call, so it only reflects the most recent frame.
		/// </summary>
		public HashSet<Sprite2D> spritesInCamera = new HashSet<Sprite2D>();
		
		public Map()
		{
		}
		
		public Map(XElement xml, Dictionary<int, Core.Image2D> imageCache, Dictionary<int, Sprite2D> spriteCache)
		{
			// Image2D
			int[] images = xml.Element("Images").Int32ArrayValue();
			
			tiles = new Core.Image2D[images.Length];
			for (int i = images.Length - 1; i >= 0; --i) {
				tiles[i] = imageCache[images[i]];
			}
			
			// Grid size
			int[] gridSize = xml.Element("GridSize").Int32ArrayValue();
			
			gridWidth = gridSize[0];
			gridHeight = gridSize[1];
			
			// Grid count
			int[] gridCount = xml.Element("GridCount").Int32ArrayValue();
			
			gridCountX = gridCount[0];
			gridCountY = gridCount[1];
			
			// Grids
			grids = new int[gridCountY * gridCountX];		
			grids = xml.Element("Grids").Int32ArrayValue();
			
			// Sprites
			sprites = new List<Sprite2D>();
			
			foreach (XElement spriteXml in xml.Element("Sprites").Elements("Sprite")) {
				int id = spriteXml.Element("ID").Int32Value();
				// Each placed sprite is a clone of the cached template, so position and extra are
				// set per instance.
				Sprite2D sprite = spriteCache[id].Clone();
				Vector2 pos = spriteXml.Element("Pos").Vector2Value();
				
				sprite.X = pos.x;
				sprite.Y = pos.y;
				sprite.extra = spriteXml.Element("Extra").Int32Value();
						
				sprites.Add(sprite);
			}
						
			// Size
			int[] size = xml.Element("Size").Int32ArrayValue();
			
			width = size[0];
			height = size[1];
		}
		
		public void Render(Matrix4x4 m, Rect clip)
		{
			spritesInCamera.Clear();
			
			Rect r = new Rect(x, y, width, height).Intersect(clip);

			if (r.width == 0 || r.height == 0)
				return;
			
			if (grids != null) {
				// Example: x = 0, gridWidth = 32 and a visible span of 40 to 100 give bx = 1 and
				// ex = 99 / 32 = 3. The -1 keeps a right edge that falls on a tile boundary, such
				// as 96, from pulling in column 3.
				int bx = (int)(r.x - x) / gridWidth;
				int by = (int)(r.y - y) / gridHeight;
				int ex = (int)(r.xMax - x - 1) / gridWidth;
				int ey = (int)(r.yMax - y - 1) / gridHeight;
				int sx = bx * gridWidth + x;
				int sy = by * gridHeight + y;
				int i;
	
				for (int tx = bx, px = sx; tx <= ex; px += gridWidth, ++tx) {
					for (int ty = by, py = sy, c = tx * gridCountY; ty <= ey; py += gridHeight, ++ty) {
						i = grids[c + ty];

						if (i < 0)
							continue;

						tiles[i].Draw(m * Matrix4x4.TRS(new Vector3(px, py, 0), Quaternion.identity, Vector3.one));
					}
				}
			}
			
			if (sprites != null) {
				// The clip grows by half its size on each side, so a 800x480 clip at 0,0 becomes
				// -400,-240 to 1200,720. Sprites are tested by their position point only.
				Rect clip2 = Rect.MinMaxRect(clip.x - clip.width / 2, clip.y - clip.height / 2, clip.xMax + clip.width / 2, clip.yMax + clip.height / 2);
				
				foreach (Sprite2D sprite in sprites) {
					if (clip2.Contains(sprite.pos)) {
						spritesInCamera.Add(sprite);
						sprite.Render(m);
					}
				}
			}
		}
		
		public Map Clone()
		{
			Map map = new Map();
			
			map.CloneForm(this);
			
			return map;
		}
		
		/// <summary>
		/// The tiles and grids arrays are shared with the source. The sprite list is new but holds
		/// the same sprite objects. x, y and spritesInCamera are not copied.
		/// </summary>
		public void CloneForm(Map map)
		{
			tiles = map.tiles;
			gridWidth = map.gridWidth;
			gridHeight = map.gridHeight;
			gridCountX = map.gridCountX;
			gridCountY = map.gridCountY;
			width = map.width;
			height = map.height;
			grids = map.grids;
			
			sprites = new List<Sprite2D>(map.sprites);
		}
	}
}
