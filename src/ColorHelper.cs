/*
 * Extension helpers that make rich-text color tags from a Color and set a Text label cut to a
 * length limit.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ColorHelper {

	public static string ToHex(this Color color)
	{
		// Channels are truncated, not rounded: r = 0.5 gives 127.5, then 127, which is written as
		// "7F". Alpha is left out.
		return "#"+
			((int)(color.r * 255f)).ToString("X2")+
			((int)(color.g * 255f)).ToString("X2")+
			((int)(color.b * 255f)).ToString("X2");
	}

	public static string ToHexTag(this Color color)
	{
		return "<color="+color.ToHex()+">";
	}

	public static string GetEndTag(this Color color)
	{
		return "</color>";
	}

	public static void SetName(this Text text, string name, int limit, string replace ="...")
	{
		string temp = name;
		if (name.Length > limit)
		{
			// With name "Alexander", limit 4 and the default replace, the label becomes "Alex...".
			temp = name.Substring(0,limit) + replace;
		}
		text.text = temp;
	}
}
