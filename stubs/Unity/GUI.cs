// Stand-in for Unity's immediate-mode GUI (OnGUI): it draws nothing. Each frame's OnGUI passes record the buttons,
// boxes and text fields they lay out, so that the Host can list them (GUI.Shown), press a button (GUI.Press) or type
// into a text field (GUI.Type) for the next frame's pass.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		static int frame = -1, fieldIndex;
		static List<string> building = new List<string>();
		static readonly Dictionary<string, int> buttonsSeen = new Dictionary<string, int>();
		static string pressLabel, typedText;
		static int pressNth, pressFrame = -1, typedNth, typedFrame = -1;

		/// <summary>Host: the controls laid out in the last frame, in order: "Button: label", "Box: text", "Label: text", "TextField: text".</summary>
		public static IReadOnlyList<string> Shown { get; private set; } = new List<string>();

		/// <summary>Host: the nth Button (from 0) with this label returns true in the next frame's pass.</summary>
		public static void Press(string label, int nth = 0) { pressLabel = label; pressNth = nth; pressFrame = Time.frameCount + 1; }

		/// <summary>Host: the nth TextField (from 0) returns this text in the next frame's pass.</summary>
		public static void Type(int nth, string text) { typedNth = nth; typedText = text; typedFrame = Time.frameCount + 1; }

		internal static void Run(Action onGui)
		{
			if (Time.frameCount != frame)
			{
				if (frame >= 0) Shown = building;
				building = new List<string>();
				buttonsSeen.Clear();
				fieldIndex = 0;
				frame = Time.frameCount;
			}
			onGui();
		}

		internal static void Record(string kind, string text) { building.Add(kind + ": " + text); }

		internal static bool DoButton(string text)
		{
			Record("Button", text);
			buttonsSeen.TryGetValue(text, out int n);
			buttonsSeen[text] = n + 1;
			return pressFrame == Time.frameCount && text == pressLabel && n == pressNth;
		}

		internal static string DoTextField(string text)
		{
			if (typedFrame == Time.frameCount && fieldIndex == typedNth) text = typedText;
			fieldIndex++;
			Record("TextField", text);
			return text;
		}

		public static Color color { get; set; } = Color.white;
		public static GUISkin skin { get; } = new GUISkin();

		public static bool Button(Rect position, string text) { return DoButton(text); }
		public static string TextField(Rect position, string text) { return DoTextField(text); }
	}

	public static class GUILayout
	{
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.DoButton(text); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(text); }
		public static string TextField(string text, params GUILayoutOption[] options) { return GUI.DoTextField(text); }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Record("Label", text); }
		public static void Box(string text, params GUILayoutOption[] options) { GUI.Record("Box", text); }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Record("Box", text); }
		public static void Box(Texture image, GUIStyle style, params GUILayoutOption[] options) { GUI.Record("Box", image == null ? "" : "[" + image.width + "x" + image.height + " image]"); }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	public sealed class GUILayoutOption { }

	[Serializable]
	public sealed class GUIStyle { }

	public sealed class GUISkin : Object
	{
		public GUIStyle box { get; set; } = new GUIStyle();
	}
}
