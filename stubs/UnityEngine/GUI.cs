// Part of the engine stand-in (stands in for the engine's immediate-mode GUI: GUI, GUIContent,
// GUISkin, GUIStyle, GUIStyleState, GUIUtility, Event). Nothing is rendered: each control records
// what it draws (its rect in screen pixels, top-left origin, after GUI.matrix and the group
// offsets, and its text or texture resource path), and the host feeds back clicks, typed text and
// the mouse (Input) between frames.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class GUIContent
	{
		public string text;

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUISkin
	{
		public Font font;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState();
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public RectOffset border = new RectOffset();
		public RectOffset margin = new RectOffset();
		public RectOffset padding = new RectOffset();
		public RectOffset overflow = new RectOffset();
		public Font font;
		public bool wordWrap;
		public TextClipping clipping = TextClipping.Overflow;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			normal = Copy(other.normal);
			active = Copy(other.active);
			onNormal = Copy(other.onNormal);
			alignment = other.alignment;
			border = Copy(other.border);
			margin = Copy(other.margin);
			padding = Copy(other.padding);
			overflow = Copy(other.overflow);
			font = other.font;
			wordWrap = other.wordWrap;
			clipping = other.clipping;
		}

		static GUIStyleState Copy(GUIStyleState s)
		{
			GUIStyleState c = new GUIStyleState();
			c.background = s.background;
			c.textColor = s.textColor;
			return c;
		}

		static RectOffset Copy(RectOffset o)
		{
			return new RectOffset(o.left, o.right, o.top, o.bottom);
		}

		// Font size from the font's resource name ("font/font22" -> 22), else 12.
		float FontSize()
		{
			Font f = font != null ? font : GUI.skin.font;
			if (f != null && f.name != null)
			{
				int i = f.name.Length;
				while (i > 0 && char.IsDigit(f.name[i - 1]))
				{
					i--;
				}
				int size;
				if (int.TryParse(f.name.Substring(i), out size) && size > 0)
				{
					return size;
				}
			}
			return 12;
		}

		// Glyphs are taken as 0.6 em wide and lines as 1.2 em high.
		public Vector2 CalcSize(GUIContent content)
		{
			float size = FontSize();
			string[] lines = (content.text ?? "").Split('\n');
			int longest = 0;
			foreach (string line in lines)
			{
				longest = Math.Max(longest, line.Length);
			}
			return new Vector2(Mathf.Ceil(longest * 0.6f * size) + padding.left + padding.right,
				Mathf.Ceil(lines.Length * 1.2f * size) + padding.top + padding.bottom);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			float size = FontSize();
			int perLine = Math.Max(1, (int)((width - padding.left - padding.right) / (0.6f * size)));
			int count = 0;
			foreach (string line in (content.text ?? "").Split('\n'))
			{
				count += wordWrap ? Math.Max(1, (line.Length + perLine - 1) / perLine) : 1;
			}
			return Mathf.Ceil(count * 1.2f * size) + padding.top + padding.bottom;
		}
	}

	public class Event
	{
		static Event currentEvent = new Event();

		string type = "none";
		string key;

		public static Event current
		{
			get { return currentEvent; }
		}

		public static Event KeyboardEvent(string key)
		{
			Event e = new Event();
			e.type = "keyDown";
			e.key = key.ToLowerInvariant();
			return e;
		}

		public override bool Equals(object obj)
		{
			Event e = obj as Event;
			return e != null && e.type == type && e.key == key;
		}

		public override int GetHashCode()
		{
			return type.GetHashCode() ^ (key ?? "").GetHashCode();
		}
	}

	public static class GUIUtility
	{
		// Screen pixels (top-left origin) to the current GUI space: undoes GUI.matrix, then the
		// offset of the open groups.
		public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
		{
			Vector2 p = GUI.Unmatrix(screenPoint);
			return p - GUI.GroupOffset;
		}
	}

	public static class GUI
	{
		/// <summary>One control as drawn in a frame (host-facing).</summary>
		public class Drawn
		{
			public string kind;		// label, button, toggle, grid, box, textfield, password, textarea, slider, texture, group
			public Rect rect;		// screen pixels, top-left origin
			public string text;		// shown text, or the texture's resource path
			public bool on;			// toggle state / selected grid cell
			public bool enabled;
			public bool clickable;
		}

		class Group
		{
			public Vector2 offset;	// GUI space
			public Rect clip;		// screen pixels
		}

		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static GUISkin skin = new GUISkin();
		public static bool enabled = true;
		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static Color contentColor = Color.white;

		/// <summary>What the last frame drew, in draw order (host-facing).</summary>
		public static List<Drawn> drawn = new List<Drawn>();

		static List<Drawn> drawing = new List<Drawn>();
		static List<Group> groups = new List<Group>();
		static string nextName;
		static string focusedName = "";
		static string clickText;
		static int textFieldCount;
		static Dictionary<int, Drawn> typed = new Dictionary<int, Drawn>();	// field number -> typed text at its rect
		static bool mouseWasDown;
		static bool mouseUp;
		static bool mouseUsed;
		static Vector2 downPoint;

		#region host

		/// <summary>Starts a frame's GUI pass (call before the OnGUI methods): resets the GUI state as the engine does.</summary>
		public static void BeginFrame()
		{
			drawing = new List<Drawn>();
			groups.Clear();
			matrix = Matrix4x4.identity;
			enabled = true;
			color = backgroundColor = contentColor = Color.white;
			nextName = null;
			textFieldCount = 0;

			bool down = Input.GetMouseButton(0);
			if (down && !mouseWasDown)
			{
				downPoint = Input.guiPoint;
			}
			mouseUp = mouseWasDown && !down;
			mouseWasDown = down;
			mouseUsed = false;
		}

		/// <summary>Ends a frame's GUI pass (call after the OnGUI methods).</summary>
		public static void EndFrame()
		{
			drawn = drawing;
			clickText = null;
			foreach (int n in new List<int>(typed.Keys))
			{
				if (n > textFieldCount)
				{
					typed.Remove(n);
				}
			}
		}

		/// <summary>Makes the first button/toggle/grid cell showing text fire in the next frame; false if the last frame showed none.</summary>
		public static bool Click(string text)
		{
			text = text.Trim();
			foreach (Drawn d in drawn)
			{
				if (d.clickable && d.text == text)
				{
					clickText = text;
					return true;
				}
			}
			return false;
		}

		/// <summary>Makes the nth text field (from 1, in draw order) of the last frame return text from now on; false if there is none.</summary>
		public static bool Type(int n, string text)
		{
			int i = 0;
			foreach (Drawn d in drawn)
			{
				if (d.kind == "textfield" || d.kind == "password" || d.kind == "textarea")
				{
					if (++i == n)
					{
						Drawn t = new Drawn();
						t.text = text;
						t.rect = d.rect;
						typed[n] = t;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>The last frame's controls, one a line: kind x y w h text.</summary>
		public static string Dump()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Drawn d in drawn)
			{
				string kind = d.kind;
				if (d.on)
				{
					kind += "*";
				}
				if (!d.enabled && d.clickable)
				{
					kind += "(disabled)";
				}
				sb.AppendFormat("{0} {1} {2} {3} {4} {5}\n", kind, Mathf.RoundToInt(d.rect.x), Mathf.RoundToInt(d.rect.y),
					Mathf.RoundToInt(d.rect.width), Mathf.RoundToInt(d.rect.height), d.text);
			}
			return sb.ToString();
		}

		#endregion

		#region recording

		internal static Vector2 GroupOffset
		{
			get { return groups.Count > 0 ? groups[groups.Count - 1].offset : Vector2.zero; }
		}

		static Rect Clip
		{
			get { return groups.Count > 0 ? groups[groups.Count - 1].clip : new Rect(0, 0, Screen.width, Screen.height); }
		}

		static Vector2 Apply(float x, float y)
		{
			Vector3 p = matrix.MultiplyPoint3x4(new Vector3(x, y, 0));
			return new Vector2(p.x, p.y);
		}

		internal static Vector2 Unmatrix(Vector2 p)
		{
			Vector2 o = Apply(0, 0);
			Vector2 ex = Apply(1, 0) - o;
			Vector2 ey = Apply(0, 1) - o;
			float det = ex.x * ey.y - ex.y * ey.x;
			Vector2 d = p - o;
			return new Vector2((d.x * ey.y - d.y * ey.x) / det, (ex.x * d.y - ex.y * d.x) / det);
		}

		static Rect ToScreen(Rect r)
		{
			Vector2 off = GroupOffset;
			Vector2 a = Apply(r.x + off.x, r.y + off.y);
			Vector2 b = Apply(r.x + r.width + off.x, r.y + r.height + off.y);
			return Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
		}

		static bool Overlaps(Rect a, Rect b)
		{
			return a.xMin < b.xMax && b.xMin < a.xMax && a.yMin < b.yMax && b.yMin < a.yMax;
		}

		static string Shown(string text, GUIStyle style)
		{
			if (!string.IsNullOrEmpty(text))
			{
				return text.Replace("\n", "\\n").Trim();
			}
			if (style != null && style.normal.background != null)
			{
				return style.normal.background.name;
			}
			return "";
		}

		static string TakeName()
		{
			string name = nextName;
			nextName = null;
			return name ?? "";
		}

		// Records a control; null when it lies outside the visible area (not drawn, not hit).
		static Drawn Record(string kind, Rect r, string shown, bool clickable)
		{
			Rect s = ToScreen(r);
			if (shown == "" || !Overlaps(s, Clip))
			{
				return null;
			}
			Drawn d = new Drawn();
			d.kind = kind;
			d.rect = s;
			d.text = shown;
			d.enabled = enabled;
			d.clickable = clickable;
			drawing.Add(d);
			return d;
		}

		static bool Inside(Rect s, Vector2 p)
		{
			return s.Contains(p) && Clip.Contains(p);
		}

		// A click: the pending `click` text (a disabled control, such as one under a popup, leaves it to
		// the next control showing that text), or a mouse press and release both inside the control.
		static bool Fires(Drawn d, Rect s)
		{
			bool fire = false;
			if (d != null && clickText != null && d.text == clickText && enabled)
			{
				clickText = null;
				fire = true;
			}
			if (mouseUp && !mouseUsed && enabled && Inside(s, downPoint) && Inside(s, Input.guiPoint))
			{
				mouseUsed = true;
				fire = true;
			}
			return fire && enabled;
		}

		#endregion

		#region controls

		public static void Label(Rect position, string text)
		{
			Label(position, text, null);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			TakeName();
			Record("label", position, Shown(text, style), false);
		}

		public static void Label(Rect position, GUIContent content, GUIStyle style)
		{
			Label(position, content.text, style);
		}

		public static void Box(Rect position, string text, GUIStyle style)
		{
			TakeName();
			Record("box", position, Shown(text, style), false);
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			TakeName();
			Drawn d = Record("button", position, Shown(text, style), true);
			return Fires(d, ToScreen(position));
		}

		public static bool RepeatButton(Rect position, string text, GUIStyle style)
		{
			TakeName();
			Drawn d = Record("button", position, Shown(text, style), true);
			Rect s = ToScreen(position);
			bool held = enabled && Input.GetMouseButton(0) && Inside(s, downPoint) && Inside(s, Input.guiPoint);
			return Fires(d, s) || held;
		}

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			TakeName();
			Drawn d = Record("toggle", position, Shown(text, style), true);
			if (d != null)
			{
				d.on = value;
			}
			return Fires(d, ToScreen(position)) ? !value : value;
		}

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style)
		{
			TakeName();
			int rows = (texts.Length + xCount - 1) / xCount;
			float gap = style != null ? Math.Max(style.margin.left, style.margin.right) : 0;
			float gapY = style != null ? Math.Max(style.margin.top, style.margin.bottom) : 0;
			float w = (position.width - gap * (xCount - 1)) / xCount;
			float h = rows > 0 ? (position.height - gapY * (rows - 1)) / rows : 0;
			int result = selected;
			for (int i = 0; i < texts.Length; i++)
			{
				Rect cell = new Rect(position.x + (i % xCount) * (w + gap), position.y + (i / xCount) * (h + gapY), w, h);
				Drawn d = Record("grid", cell, Shown(texts[i], style), true);
				if (d != null)
				{
					d.on = i == selected;
				}
				if (Fires(d, ToScreen(cell)))
				{
					result = i;
				}
			}
			return result;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
		{
			TakeName();
			Record("slider", position, value.ToString(), false);
			Rect s = ToScreen(position);
			if (enabled && Input.GetMouseButton(0) && Inside(s, downPoint) && s.width > 0)
			{
				float t = Mathf.Clamp((Input.guiPoint.x - s.x) / s.width, 0, 1);
				return leftValue + (rightValue - leftValue) * t;
			}
			return value;
		}

		// Text fields count from 1 in draw order among the visible ones; mask is '\0' but for password fields.
		static string Field(string kind, Rect position, string text, int maxLength, char mask)
		{
			string name = TakeName();
			Drawn d = Record(kind, position, "\"\"", false);
			if (d == null)
			{
				return text;
			}
			textFieldCount++;
			if (enabled && mouseWasDown && Inside(d.rect, downPoint))
			{
				focusedName = name;
			}
			Drawn t;
			if (typed.TryGetValue(textFieldCount, out t))
			{
				if (d.rect != t.rect)
				{
					typed.Remove(textFieldCount);
				}
				else if (enabled)
				{
					focusedName = name;
					text = t.text;
					if (maxLength >= 0 && text.Length > maxLength)
					{
						text = text.Substring(0, maxLength);
					}
				}
			}
			string v = text ?? "";
			d.text = "\"" + (mask != '\0' ? new string(mask, v.Length) : v.Replace("\n", "\\n")) + "\"";
			return text;
		}

		public static string TextField(Rect position, string text, GUIStyle style)
		{
			return Field("textfield", position, text, -1, '\0');
		}

		public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
		{
			return Field("textfield", position, text, maxLength, '\0');
		}

		public static string TextArea(Rect position, string text, GUIStyle style)
		{
			return Field("textarea", position, text, -1, '\0');
		}

		public static string TextArea(Rect position, string text, int maxLength, GUIStyle style)
		{
			return Field("textarea", position, text, maxLength, '\0');
		}

		public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style)
		{
			return Field("password", position, password, -1, maskChar);
		}

		public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style)
		{
			return Field("password", position, password, maxLength, maskChar);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			if (image != null)
			{
				Record("texture", position, image.name ?? "", false);
			}
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
			if (image != null)
			{
				Record("texture", position, image.name ?? "", false);
			}
		}

		public static void BeginGroup(Rect position)
		{
			BeginGroup(position, "");
		}

		public static void BeginGroup(Rect position, Texture image)
		{
			BeginGroup(position, image != null ? image.name ?? "" : "");
		}

		public static void BeginGroup(Rect position, GUIStyle style)
		{
			BeginGroup(position, Shown(null, style));
		}

		static void BeginGroup(Rect position, string shown)
		{
			TakeName();
			Record("group", position, shown, false);
			Rect s = ToScreen(position);
			Rect clip = Clip;
			Group g = new Group();
			g.offset = GroupOffset + new Vector2(position.x, position.y);
			g.clip = Rect.MinMaxRect(Math.Max(s.xMin, clip.xMin), Math.Max(s.yMin, clip.yMin), Math.Min(s.xMax, clip.xMax), Math.Min(s.yMax, clip.yMax));
			groups.Add(g);
		}

		public static void EndGroup()
		{
			if (groups.Count > 0)
			{
				groups.RemoveAt(groups.Count - 1);
			}
		}

		public static void SetNextControlName(string name)
		{
			nextName = name;
		}

		public static string GetNameOfFocusedControl()
		{
			return focusedName;
		}

		#endregion
	}
}
