using UnityEngine;

/// <summary>
/// Rect helpers used throughout the GUI; each returns a new Rect and leaves the argument as it was.
/// </summary>
public static class RectExtension
{
	/// <summary>
	/// The overlap of the two rects; rects that do not overlap give a rect of zero width or height.
	/// </summary>
	public static Rect Intersect(this Rect a, Rect b)
	{
		float xMin = Mathf.Max(a.xMin, b.xMin);
		float yMin = Mathf.Max(a.yMin, b.yMin);
		float xMax = Mathf.Max(Mathf.Min(a.xMax, b.xMax), xMin);
		float yMax = Mathf.Max(Mathf.Min(a.yMax, b.yMax), yMin);
		return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
	}

	/// <summary>
	/// True when the rects share some area; rects that only touch at an edge do not.
	/// </summary>
	public static bool IntersectsWith(this Rect a, Rect b)
	{
		return a.xMin < b.xMax && b.xMin < a.xMax && a.yMin < b.yMax && b.yMin < a.yMax;
	}

	public static Rect Offset(this Rect r, Vector2 offset)
	{
		return new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
	}

	public static Rect Offset(this Rect r, float x, float y)
	{
		return new Rect(r.x + x, r.y + y, r.width, r.height);
	}

	/// <summary>
	/// Scales position and size alike, e.g. into the doubled GUI of GUI2X.
	/// </summary>
	public static Rect Scale(this Rect r, Vector2 scale)
	{
		return new Rect(r.x * scale.x, r.y * scale.y, r.width * scale.x, r.height * scale.y);
	}
}
