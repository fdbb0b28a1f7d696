/*
 * Collects quads submitted during a frame and draws them in groups through Graphics.DrawMesh, with
 * each quad transformed to world space on the CPU and drawn with an identity matrix. Opaque quads
 * become one mesh per material. Transparent quads are sorted by z translation and merged only
 * across neighbours that share material and tint. Callers add data through the shared batch and
 * then call Flush, which draws and empties both queues.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Core{
	public class DrawBatch{
		private const int quardCount = 10000;
		/// <summary>
		/// One quad. Only the first four vertices and uv entries are read. Both arrays are held by
		/// reference, so callers may share them as long as they stay unchanged until Flush.
		/// </summary>
		public class BatchData{
			public BatchData(Material m, Vector3[] vertices, Vector2[] uv, Color c, Matrix4x4 mat){
				this.vertices = vertices;
				this.uv = uv;
				this.mat = mat;
				this.m = m;
				this.c = c;
			}
			
			public BatchData(Material m, Vector3[] vertices, Vector2[] uv, Matrix4x4 mat){
				this.vertices = vertices;
				this.uv = uv;
				this.mat = mat;
				this.m = m;
				this.c = Color.white;
			}
			
			public Vector2[] uv;
			public Vector3[] vertices;
			public Matrix4x4 mat;
			public Material m;
			public Color c;
		}
		
		public static DrawBatch drawBatch;
		/// <summary>
		/// Created lazily on first access. The public field behind it can still be set directly.
		/// </summary>
		public static DrawBatch batch{
			get{
				if(drawBatch == null){
					drawBatch = new DrawBatch();
				}
				
				return drawBatch;
			}
		}
		
		private Dictionary<Material, List<BatchData>> defaultDatas = new Dictionary<Material, List<BatchData>>(50);
		private List<BatchData> transparentDatas = new List<BatchData>(500);
		
		/// <summary>
		/// Shared index table. Quad q uses vertices 4q..4q+3 in twelve indices: two triangles, then
		/// the same two reversed, so each quad shows from both sides. One group can hold at most
		/// 10000 quads.
		/// </summary>
		private int[] ts = new int[10000 * 12];
		
		public DrawBatch(){
			int[] array = new int[]{0, 1, 2, 1, 3, 2, 0, 2, 1, 1, 2, 3};
			// Example: the second block is 4,5,6,5,7,6,4,6,5,5,6,7, which is the first block
			// shifted by 4.
			for(int i = 0; i < ts.Length; i+=12){
				Array.Copy(array, 0, ts, i, 12);
				int j = array.Length;
				while(--j >= 0){
					array[j]+=4;
				}
			}
			
			// Field initializers run before this body, so meshs already exists, and its capacity
			// of 20 pre-creates that many meshes.
			int q = meshs.Capacity;
			while(--q >= 0){
				meshs.Add(new Mesh());
			}
		}
		
		private int curMeshIndex;
		private List<Mesh> meshs = new List<Mesh>(20);
		/// <summary>
		/// Flush resets the cursor, and the pool grows when a frame needs more meshes than it
		/// holds. Each draw gets its own mesh because DrawMesh queues the mesh for rendering later
		/// in the frame.
		/// </summary>
		private Mesh GetMesh(){
			if(curMeshIndex >= meshs.Count){
				meshs.Add(new Mesh());
			}
			
			return meshs[curMeshIndex++];
		}
		
		public void AddDefault(BatchData data){
			List<BatchData> lbd;
			if(!defaultDatas.TryGetValue(data.m, out lbd)){
				lbd = new List<BatchData>(200);
				defaultDatas.Add(data.m, lbd);
			}
			
			lbd.Add(data);
		}
		
		public void AddTransparent(BatchData data){
			transparentDatas.Add(data);
		}
		
		public void Flush(){
			curMeshIndex = 0;
			
			foreach(KeyValuePair<Material, List<BatchData>> pair in defaultDatas){
				int index = 0;
				Vector3[] vs = new Vector3[pair.Value.Count * 4];
				Vector2[] uvs = new Vector2[vs.Length];
				foreach(BatchData bd in pair.Value){
					Array.Copy(bd.uv, 0, uvs, index, 4);
					for(int i = 0; i < 4; i++){
						vs[index] = bd.mat.MultiplyPoint3x4(bd.vertices[i]);
						index++;
					}
				}
				
				// Only the first Count*12 indices are taken, matching the four vertices written
				// per entry.
				int tsl = pair.Value.Count * 12;
				int[] nts = new int[tsl];
				Array.Copy(ts, nts, tsl);
				
				Mesh m = GetMesh();
				m.Clear();
				m.vertices = vs;
				m.uv = uvs;
				m.triangles = nts;
				Graphics.DrawMesh(m, Matrix4x4.identity, pair.Key, 0);
			}//for
			
			// Sorts ascending by m23, the z translation. List.Sort is not stable, so entries with
			// equal m23 may come out in any order.
			transparentDatas.Sort(delegate(BatchData x, BatchData y) {
				if(x.mat.m23 == y.mat.m23){
					return 0;
				}else if(x.mat.m23 < y.mat.m23){
					return -1;
				}else{
					return 1;
				}
			});
			
			// Walks back from the highest m23, taking the longest run of neighbours with equal
			// material and color. Example: materials A,A,B,B,B at 0..4 give run 2..4 (n=3), then
			// 0..1 (n=2).
			for(int i = transparentDatas.Count - 1; i >= 0; i--){
				int end = i;
				
				BatchData curData = transparentDatas[i];
				do{
					BatchData d = transparentDatas[i];
					if(curData != d && (curData.m != d.m || curData.c != d.c)){
						break;
					}
				}while(--i >= 0);
				
				// The loop stops on the first mismatch or at -1, one before the run, so this moves
				// i to the run's first entry.
				i++;
				
				int n = end - i + 1;
				
				Vector3[] vs = new Vector3[n * 4];
				Vector2[] uvs = new Vector2[vs.Length];
				int index = 0;
				for(int j = end; j >= i; j--){
					BatchData bd = transparentDatas[j];
					Array.Copy(bd.uv, 0, uvs, index, 4);
					for(int k = 0; k < 4; k++){
						vs[index] = bd.mat.MultiplyPoint3x4(bd.vertices[k]);
						index++;
					}
				}
				
				int[] nts = new int[n * 12];
				Array.Copy(ts, nts, nts.Length);
				
				Mesh m = GetMesh();
				m.Clear();
				m.vertices = vs;
				m.uv = uvs;
				m.triangles = nts;
				
				// Any tint other than white reaches the shader's _Color through a property block,
				// leaving the shared material untouched.
				if(curData.c == Color.white){
					Graphics.DrawMesh(m, Matrix4x4.identity, curData.m, 0);
				}else{
					MaterialPropertyBlock pb = new MaterialPropertyBlock();
					pb.Clear();
					pb.AddColor("_Color", curData.c);
					Graphics.DrawMesh(m, Matrix4x4.identity, curData.m, 0, null, 0, pb);
				}
			}
			
			// Emptied after drawing, so each frame's quads must be added again before the next
			// Flush.
			defaultDatas.Clear();
			transparentDatas.Clear();
		}
	}//class
}//namespace
