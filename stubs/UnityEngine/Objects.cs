// Part of the engine stand-in (UnityEngine): objects, game objects with their components, the
// coroutine runner (the host calls MonoBehaviour.StepCoroutines once a frame), audio sources,
// cameras and the asset types. Nothing is drawn or played; state is kept.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }

		public static void Destroy(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				GameObject.live.Remove(go);
				foreach (Component c in go.components.ToArray())
					Destroy(c);
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
					mb.StopAllCoroutines();
				AudioSource source = comp as AudioSource;
				if (source != null)
					source.Stop();
				if (comp.gameObject != null)
					comp.gameObject.components.Remove(comp);
			}
		}

		// A game object is copied with all its components; for a component, its game object is
		// copied and the matching component of the copy is returned.
		public static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			if (go != null)
				return go.Clone();
			Component comp = original as Component;
			if (comp != null)
			{
				if (comp.gameObject == null)
					return comp.CloneTo(new GameObject(comp.name + "(Clone)"));
				GameObject copy = comp.gameObject.Clone();
				return copy.components[comp.gameObject.components.IndexOf(comp)];
			}
			Object clone = (Object)original.MemberwiseClone();
			clone.name = original.name + "(Clone)";
			return clone;
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> live = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			live.Add(this);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in live)
				if (go.name == name)
					return go;
			return null;
		}

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in components)
				if (c is T)
					return (T)c;
			return null;
		}

		public T[] GetComponents<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
				if (c is T)
					found.Add((T)c);
			return found.ToArray();
		}

		internal GameObject Clone()
		{
			GameObject copy = new GameObject(name + "(Clone)");
			foreach (Component c in components)
				c.CloneTo(copy);
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T GetComponent<T>() where T : Component
		{
			return gameObject == null ? (this as T) : gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>() where T : Component
		{
			if (gameObject == null)
				return this is T ? new T[] { (T)this } : new T[0];
			return gameObject.GetComponents<T>();
		}

		internal virtual Component CloneTo(GameObject owner)
		{
			Component copy = (Component)MemberwiseClone();
			copy.gameObject = owner;
			owner.components.Add(copy);
			return copy;
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal WWW waitFor;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		// Runs the routine at once up to its first yield, as the engine does.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.owner = this;
			co.routine = routine;
			running.Add(co);
			Advance(co);
			return co;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in running.ToArray())
				if (co.owner == this)
				{
					co.done = true;
					running.Remove(co);
				}
		}

		/// <summary>
		/// Called by the host once a frame: every running coroutine advances one step, except one
		/// waiting for a WWW that is not done yet. Coroutines started during the step ran their first
		/// part already and wait for the next frame.
		/// </summary>
		public static void StepCoroutines()
		{
			foreach (Coroutine co in running.ToArray())
			{
				if (co.done)
					continue;
				if (co.waitFor != null && !co.waitFor.isDone)
					continue;
				Advance(co);
			}
		}

		static void Advance(Coroutine co)
		{
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				// The engine logs the exception and ends that coroutine.
				Debug.LogError(e);
				more = false;
			}
			if (co.done)
				return;
			if (more)
			{
				co.waitFor = co.routine.Current as WWW;
				return;
			}
			co.done = true;
			running.Remove(co);
		}
	}

	public class AudioSource : Behaviour
	{
		public bool mute;
		public float volume = 1f;
		public AudioClip clip;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { }

		internal override Component CloneTo(GameObject owner)
		{
			AudioSource copy = (AudioSource)base.CloneTo(owner);
			copy.isPlaying = false;
			return copy;
		}
	}

	public class Camera : Behaviour
	{
		/// <summary>Set by the host.</summary>
		public static Camera mainCamera;

		public Matrix4x4 worldToCameraMatrix = Matrix4x4.identity;
	}

	public class AudioClip : Object
	{
		public float length;
	}

	public class Texture : Object
	{
		public int width;
		public int height;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		// Only the size is taken, from a PNG header; other data keeps the current size.
		public bool LoadImage(byte[] data)
		{
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			return true;
		}
	}

	public class Font : Object
	{
	}

	public class Material : Object
	{
		public Texture mainTexture;

		public Material() { }

		public Material(Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public int[] triangles = new int[0];

		public void Clear()
		{
			vertices = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
		}
	}

	public sealed class MaterialPropertyBlock
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void Clear() { colors.Clear(); }
		public void AddColor(string name, Color value) { colors[name] = value; }
	}

	public class AsyncOperation
	{
	}

	// Draw calls of a renderer: nothing to do without one.
	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
	}
}
