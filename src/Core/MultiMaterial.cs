/*
 * Wraps one texture in three material copies, for opaque, alpha and tinted drawing, each cloned
 * from a prototype loaded from Resources. The prototypes are loaded on first use and cached
 * statically for every later instance. width and height are the sizes Image2D divides pixel
 * rectangles by to get UVs.
 */
using UnityEngine;

namespace Core{
	public class MultiMaterial {
		private static Material _defaultMaterialSeed;
		private static Material _transparentMaterialSeed;
		private static Material _colorMaterialSeed;
		//DrawBatch方式需要用到
		public Material defaultMaterial;
		public Material transparentMaterial;
		public Material colorMaterial;
		public int width;
		public int height;
		public MultiMaterial(Texture texture, int width, int height){
			// This changes the texture itself, so every other user of it also samples clamped.
			texture.wrapMode = TextureWrapMode.Clamp;
			
			defaultMaterial = new Material(defaultMaterialSeed);
			transparentMaterial = new Material (transparentMaterialSeed);
			colorMaterial = new Material (colorMaterialSeed);
			
			defaultMaterial.mainTexture = texture;
			transparentMaterial.mainTexture = texture;
			colorMaterial.mainTexture = texture;
			
			this.width = width;
			this.height = height;
		}
		
		/// <summary>
		/// Resources.Load returns null when nothing is found, and the null check then retries the
		/// load on the next access.
		/// </summary>
		private static Material defaultMaterialSeed{
			get{
				if(_defaultMaterialSeed == null){
					_defaultMaterialSeed = Resources.Load("material/DefaultMaterial", typeof(Material)) as Material;
				}
				return _defaultMaterialSeed;
			}
		}
		
		private static Material transparentMaterialSeed{
			get{
				if(_transparentMaterialSeed == null){
					_transparentMaterialSeed = Resources.Load("material/TransparentMaterial", typeof(Material)) as Material;
				}
				return _transparentMaterialSeed;
			}
		}
		
		private static Material colorMaterialSeed{
			get{
				if(_colorMaterialSeed == null){
					_colorMaterialSeed = Resources.Load("material/ColorMaterial", typeof(Material)) as Material;
				}
				return _colorMaterialSeed;
			}
		}
	}//class
}//namespace
