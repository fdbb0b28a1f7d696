/*
 * LINQ to XML helpers that read an element's text as typed values, falling back to zero, false,
 * empty or default values instead of throwing, plus helpers to add, replace or ensure child
 * elements.
 */
using System;
using System.Xml.Linq;
using UnityEngine;

public static class XmlExtension
{
	/// <summary>
	/// One shared empty element returned for every missing child, so readers see an empty string;
	/// changing it would affect all such lookups.
	/// </summary>
	static XElement defaultElement;

	static XmlExtension()
	{
		defaultElement = new XElement("n");
	}

	public static XElement ElementOrDefault(this XElement value, XName name)
	{
		XElement ret = value.Element(name);

		return ret == null ? defaultElement : ret;
	}

	public static bool BooleanValue(this XElement value)
	{
		int intRet;

		if (int.TryParse(value.Value, out intRet))
		{
			// Any integer text counts, nonzero as true; otherwise "true" or "false" in any case is
			// parsed, and anything else is false.
			return intRet == 0 ? false : true;
		}
		else
		{
			bool boolRet;

			if (bool.TryParse(value.Value, out boolRet))
			{
				return boolRet;
			}
			else
			{
				return false;
			}
		}
	}

	public static double DoubleValue(this XElement value)
	{
		double ret;

		// TryParse leaves 0 on failure; number parsing here follows the current culture.
		double.TryParse(value.Value, out ret);

		return ret;
	}

	public static long Int64Value(this XElement value)
	{
		long ret;

		long.TryParse(value.Value, out ret);

		return ret;
	}

	public static int Int32Value(this XElement value)
	{
		int ret;

		int.TryParse(value.Value, out ret);

		return ret;
	}

	public static float SingleValue(this XElement value)
	{
		float ret;

		float.TryParse(value.Value, out ret);

		return ret;
	}

	public static string StringValue(this XElement value)
	{
		return value.Value.Trim();
	}

	public static uint UInt32Value(this XElement value)
	{
		uint ret;

		uint.TryParse(value.Value, out ret);

		return ret;
	}

	public static ulong UInt64Value(this XElement value)
	{
		ulong ret;

		ulong.TryParse(value.Value, out ret);

		return ret;
	}

	public static DateTime DateTimeValue(this XElement value)
	{
		DateTime ret;

		// Only "yyyy-MM-dd HH:mm:ss" is accepted; anything else yields DateTime.MinValue.
		DateTime.TryParseExact(value.StringValue(), "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out ret);

		return ret;
	}

	public static Vector2 Vector2Value(this XElement value)
	{
		// Text "1.5,2" gives (1.5, 2); missing or unparsable parts stay 0.
		string[] strs = value.StringValue().Split(',');
		float x = 0, y = 0;

		if (strs.Length >= 1)
		{
			float.TryParse(strs[0], out x);
		}
		if (strs.Length >= 2)
		{
			float.TryParse(strs[1], out y);
		}

		return new Vector2(x, y);
	}

	public static Rect RectValue(this XElement value)
	{
		// Comma-separated x, y, width, height, e.g. "0,0,100,50"; missing parts stay 0.
		string[] strs = value.StringValue().Split(',');
		float x = 0, y = 0, w = 0, h = 0;

		if (strs.Length >= 1)
		{
			float.TryParse(strs[0], out x);
		}
		if (strs.Length >= 2)
		{
			float.TryParse(strs[1], out y);
		}
		if (strs.Length >= 3)
		{
			float.TryParse(strs[2], out w);
		}
		if (strs.Length >= 4)
		{
			float.TryParse(strs[3], out h);
		}

		return new Rect(x, y, w, h);
	}

	public static int[] Int32ArrayValue(this XElement value)
	{
		string str = value.StringValue();
		
		// Empty text gives an empty array rather than one zero; otherwise "1,,3" gives [1, 0, 3].
		if (string.IsNullOrEmpty(str))
		{
			return new int[0];
		}

		string[] strs = value.StringValue().Split(',');
		int[] ret = new int[strs.Length];
		int temp;

		for (int i = strs.Length - 1; i >= 0; --i)
		{
			int.TryParse(strs[i], out temp);
			ret[i] = temp;
		}

		return ret;
	}

	public static float[] SingleArrayValue(this XElement value)
	{
		string str = value.StringValue();

		if (string.IsNullOrEmpty(str))
		{
			return new float[0];
		}
		
		string[] strs = value.StringValue().Split(',');
		float[] ret = new float[strs.Length];
		float temp;
		
		for (int i = strs.Length - 1; i >= 0; --i)
		{
			float.TryParse(strs[i], out temp);
			ret[i] = temp;
		}
		
		return ret;
	}

	public static void AddOrReplace(this XElement value, XElement xml, bool copy)
	{
		XElement ele = value.Element(xml.Name);

		if (copy)
		{
			// With copy set, a deep copy is inserted, so the tree never shares the caller's
			// element.
			xml = new XElement(xml);
		}

		if (ele == null)
		{
			value.Add(xml);
		}
		else
		{
			// Only the first child with the same name is replaced.
			ele.ReplaceWith(xml);
		}
	}

	public static XElement EnsureElement(this XElement value, XName name)
	{
		// Returns the existing child or appends a new empty one, so the result is always attached.
		XElement ret = value.Element(name);

		if (ret == null)
		{
			ret = new XElement(name);

			value.Add(ret);
		}
		return ret;
	}
}
