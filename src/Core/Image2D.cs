/*
 * Describes one rectangle of a texture as a width-by-height quad with its corner at the origin.
 * Each Draw queues a transformed copy of it with the shared DrawBatch, choosing the opaque or
 * transparent queue from containsAlpha and the tint.
 */
using UnityEngine;

namespace Core{
	public class Image2D {
		private bool containsAlpha;
		private MultiMaterial multiMaterial;
		public  Rect srcRect;
		public int width;
		public int height;

		private Vector3[] vertices;

		private Vector2[] uv;

		//用于生成拼接图形，将会区分开资源，但同一texture，比如数字图片等
		public Image2D(Texture t, bool containsAlpha) : this(new MultiMaterial (t, (int)t.width, (int)t.height), containsAlpha) {
		}
		public Image2D(MultiMaterial mm, bool containsAlpha) : this(mm, new Rect(0,0,mm.width, mm.height),  containsAlpha) {
		}
		public Image2D(MultiMaterial mm, Rect srcRect, bool containsAlpha) {
			width = (int)srcRect.width;
			height = (int)srcRect.height;
			this.srcRect = srcRect;
			this.containsAlpha = containsAlpha;

			vertices = new Vector3[4];
			vertices[0] = new Vector3(0f, 0f, 0f);
			vertices[1] = new Vector3(0f, height, 0f);
			vertices[2] = new Vector3(width, 0f, 0f);
			vertices[3] = new Vector3(width, height, 0f);

			// srcRect's y runs down from the texture's top, so v is flipped. Example: a 256x256
			// texture with srcRect (0,0,64,32) gives u from 0 to 0.25, and v from 1 at y=0 down to
			// 0.875 at y=height.
			float u0 = srcRect.xMin / mm.width;
			float v1 = (mm.height - srcRect.yMin) / mm.height;
			float u1 = srcRect.xMax / mm.width;
			float v0 = (mm.height - srcRect.yMax) / mm.height;

			uv = new Vector2[4];
			uv[0] = new Vector2 (u0, v1);
			uv[1] = new Vector2 (u0, v0);
			uv[2] = new Vector2 (u1, v1);
			uv[3] = new Vector2 (u1, v0);
			
			multiMaterial = mm;
		}
		
		/// <summary>
		/// Shared by every image. Each draw adds this z offset to its matrix and then lowers it by
		/// 0.001, so later draws get a smaller m23, the value DrawBatch sorts transparent quads by.
		/// </summary>
		public static float zBuffer = 0;
		public void Draw(Matrix4x4 m){
			m = Matrix4x4.TRS (new Vector3 (0, 0, zBuffer), Quaternion.identity, Vector3.one) * m;
			zBuffer -= 0.001f;
			if (containsAlpha) {
				DrawBatch.batch.AddTransparent(new DrawBatch.BatchData(multiMaterial.transparentMaterial, vertices, uv, m));
			} else {
				DrawBatch.batch.AddDefault(new DrawBatch.BatchData(multiMaterial.defaultMaterial, vertices, uv, m));
			}
		}

		/// <summary>
		/// A non-white tint always goes to the transparent queue with colorMaterial, even for an
		/// image without alpha.
		/// </summary>
		public void Draw(Matrix4x4 m, Color c){
			if (c.Equals(Color.white)){
				Draw(m);
			}else{
				m = Matrix4x4.TRS (new Vector3 (0, 0, zBuffer), Quaternion.identity, Vector3.one) * m;
				zBuffer -= 0.001f;
				DrawBatch.batch.AddTransparent(new DrawBatch.BatchData(multiMaterial.colorMaterial, vertices, uv, c, m));
			}
		}
	}//class
}//namespace
