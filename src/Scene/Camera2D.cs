using UnityEngine;

namespace Scene
{
	/// <summary>
	/// The 2D camera of a Stage. (x, y) is the world point at the top-left corner of the screen and
	/// scale the zoom, so a world point p shows at (p - (x, y)) * scale in GUI coordinates; width
	/// and height are the size of the view in world units. Once the stage has a world size, the
	/// view is kept inside it.
	/// </summary>
	public class Camera2D
	{
		/// <summary>
		/// Zoom-in limit; the zoom-out limit is where the view covers the whole world.
		/// </summary>
		const float maxScale = 2f;

		public Stage stage;

		public float x;
		public float y;
		public float scale = 1f;
		public int width;
		public int height;

		public Camera2D(Stage stage)
		{
			this.stage = stage;
			SetScale(1f);
		}

		private float ViewWidth
		{
			get { return Game.screenWidth / scale; }
		}

		private float ViewHeight
		{
			get { return Game.screenHeight / scale; }
		}

		/// <summary>
		/// World to GUI coordinates.
		/// </summary>
		public Matrix4x4 Trans
		{
			get { return Matrix4x4.TRS(new Vector3(-x * scale, -y * scale, 0), Quaternion.identity, new Vector3(scale, scale, 1)); }
		}

		/// <summary>
		/// The part of the world in view.
		/// </summary>
		public Rect WorldRect
		{
			get { return new Rect(x, y, ViewWidth, ViewHeight); }
		}

		public Vector2 Center
		{
			get { return new Vector2(x + ViewWidth / 2, y + ViewHeight / 2); }
		}

		public Vector2 ScreenToWorld(Vector2 pos)
		{
			return new Vector2(pos.x / scale + x, pos.y / scale + y);
		}

		public void SetPos(float x, float y)
		{
			this.x = Limit(x, stage.worldWidth, ViewWidth);
			this.y = Limit(y, stage.worldHeight, ViewHeight);
		}

		/// <summary>
		/// Moves by a distance in world units.
		/// </summary>
		public void MovePos(float dx, float dy)
		{
			SetPos(x + dx, y + dy);
		}

		public void SetPosCenter(float x, float y)
		{
			SetPos(x - ViewWidth / 2, y - ViewHeight / 2);
		}

		/// <summary>
		/// Zooms about the centre of the view.
		/// </summary>
		public void SetScale(float scale)
		{
			Vector2 center = Center;
			float minScale = 0f;
			if (stage.worldWidth > 0 && stage.worldHeight > 0)
			{
				minScale = Mathf.Max((float)Game.screenWidth / stage.worldWidth, (float)Game.screenHeight / stage.worldHeight);
			}
			this.scale = Mathf.Clamp(scale, Mathf.Min(minScale, maxScale), maxScale);
			width = Mathf.CeilToInt(ViewWidth);
			height = Mathf.CeilToInt(ViewHeight);
			SetPosCenter(center.x, center.y);
		}

		/// <summary>
		/// Keeps [pos, pos + view] inside [0, world]; a world smaller than the view is centred.
		/// </summary>
		private static float Limit(float pos, int world, float view)
		{
			if (world <= 0)
			{
				return pos;
			}
			if (world <= view)
			{
				return (world - view) / 2;
			}
			return Mathf.Clamp(pos, 0, world - view);
		}
	}
}
