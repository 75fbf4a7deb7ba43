// The user's touches, one typed line each, run on the loop's thread one after the other; each answers with its
// output lines and then "ok" (or "error: ...").
//   click PATH               a Button, Toggle or other clickable object
//   type PATH TEXT           types into an InputField and leaves it
//   pick PATH INDEX          picks a Dropdown item
//   drag PATH DX DY [STEPS]  presses on the object, moves by (DX, DY) screen pixels and lets go
//   texts [WORD]             the visible texts (with WORD: those whose path or text holds it)
//   buttons                  the visible buttons, toggles and input fields
//   gui                      what the OnGUI screens show; press LABEL [N] and guitype N TEXT touch them
//   wait SECONDS             lets the game run
//   pause true|false         the app goes to the background or comes back
//   quit
// PATH is an object's name or the end of its path (a/b/c), with #N for the Nth match.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public static class Touch
	{
		static readonly BlockingCollection<string> lines = new BlockingCollection<string>();
		static IEnumerator current;
		public static volatile bool Quit;

		public static void ReadInput()
		{
			string line;
			while ((line = Console.ReadLine()) != null) lines.Add(line);
			lines.Add("quit");
		}

		public static void OnFrame()
		{
			if (current == null)
			{
				if (!lines.TryTake(out string line)) return;
				if (string.IsNullOrWhiteSpace(line)) return;
				try { current = Run(line); }
				catch (Exception e) { Reply("error: " + e.Message); return; }
			}
			bool more;
			try { more = current.MoveNext(); }
			catch (Exception e) { Reply("error: " + e.Message); more = false; current = null; return; }
			if (!more) { current = null; Reply("ok"); }
		}

		static void Reply(string text)
		{
			Console.WriteLine(text);
			Console.Out.Flush();
		}

		static IEnumerator Run(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string verb = words[0], arg = words.Length > 1 ? words[1] : null, rest = words.Length > 2 ? words[2] : "";
			switch (verb)
			{
				case "click": Click(Find(arg)); break;
				case "type": TypeInto(Find(arg).GetComponent<InputField>(), rest); break;
				case "pick": Find(arg).GetComponent<Dropdown>().value = int.Parse(rest); break;
				case "drag":
					string[] d = rest.Split(' ');
					return Drag(Find(arg), float.Parse(d[0]), float.Parse(d[1]), d.Length > 2 ? int.Parse(d[2]) : 10);
				case "texts": foreach (var t in Texts(arg)) Reply(t); break;
				case "buttons": foreach (var t in Clickables()) Reply(t); break;
				case "gui": foreach (var t in GUI.Shown) Reply(t); break;
				case "press":
					// The label may hold spaces; a last word that is a number is N (a label ending in a number needs N).
					string label = (arg + " " + rest).Trim();
					int space = label.LastIndexOf(' '), nth = 0;
					if (space > 0 && int.TryParse(label.Substring(space + 1), out nth)) label = label.Substring(0, space);
					GUI.Press(label, nth);
					return Frames(2);
				case "guitype": GUI.Type(int.Parse(arg), rest); return Frames(2);
				case "pause": Engine.Pause(bool.Parse(arg)); break;
				case "wait": return Wait(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
				case "quit": Quit = true; break;
				default: throw new ArgumentException("unknown touch: " + verb);
			}
			return Frames(1);
		}

		static IEnumerator Frames(int count)
		{
			for (int i = 0; i < count; i++) yield return null;
		}

		static IEnumerator Wait(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end) yield return null;
		}

		static void Click(GameObject go)
		{
			var handler = go.GetComponents<IPointerClickHandler>().FirstOrDefault();
			if (handler == null) throw new ArgumentException(Path(go) + " can't be clicked");
			handler.OnPointerClick(new PointerEventData { position = ScreenPoint(go) });
		}

		static void TypeInto(InputField field, string text)
		{
			field.Select();
			field.text = text;
			field.DeactivateInputField();
		}

		static IEnumerator Drag(GameObject go, float dx, float dy, int steps)
		{
			Vector2 start = ScreenPoint(go);
			Input.SetPointer(start, true);
			foreach (var h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(new PointerEventData { position = start });
			yield return null;
			for (int i = 1; i <= steps; i++)
			{
				Vector2 at = start + new Vector2(dx, dy) * ((float)i / steps);
				Input.SetPointer(at, true);
				foreach (var h in go.GetComponents<IDragHandler>()) h.OnDrag(new PointerEventData { position = at });
				yield return null;
			}
			Vector2 end = start + new Vector2(dx, dy);
			Input.SetPointer(end, false);
			foreach (var h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(new PointerEventData { position = end });
			yield return null;
		}

		// Where the object shows on the screen: the main camera's view of its position, or the canvas's coordinates.
		static Vector2 ScreenPoint(GameObject go)
		{
			Camera cam = Camera.main;
			Vector3 p = go.transform.position;
			return cam != null ? (Vector2)cam.WorldToScreenPoint(p) : new Vector2(p.x, p.y);
		}

		static IEnumerable<GameObject> All()
		{
			for (int i = 0; i < SceneManager.sceneCount; i++)
				foreach (var root in SceneManager.GetSceneAt(i).GetRootGameObjects())
					foreach (var t in Walk(root.transform)) yield return t.gameObject;
			foreach (var root in Engine.DontDestroyRoots())
				foreach (var t in Walk(root.transform)) yield return t.gameObject;
		}

		static IEnumerable<Transform> Walk(Transform t)
		{
			if (!t.gameObject.activeInHierarchy) yield break;
			yield return t;
			foreach (Transform child in t)
				foreach (var c in Walk(child)) yield return c;
		}

		public static string Path(GameObject go)
		{
			return go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;
		}

		static GameObject Find(string path)
		{
			if (path == null) throw new ArgumentException("which object?");
			int nth = 0, hash = path.LastIndexOf('#');
			if (hash > 0) { nth = int.Parse(path.Substring(hash + 1)); path = path.Substring(0, hash); }
			var found = All().Where(g => Path(g) == path || Path(g).EndsWith("/" + path)).Skip(nth).FirstOrDefault();
			if (found == null) throw new ArgumentException("nothing visible is called " + path);
			return found;
		}

		static IEnumerable<string> Texts(string word)
		{
			foreach (var go in All())
			{
				var text = go.GetComponent<Text>();
				if (text == null || !text.enabled || string.IsNullOrEmpty(text.text)) continue;
				string line = Path(go) + ": " + text.text.Replace("\n", "\\n");
				if (word == null || line.Contains(word)) yield return line;
			}
		}

		static IEnumerable<string> Clickables()
		{
			foreach (var go in All())
			{
				var s = go.GetComponent<Selectable>();
				if (s != null) yield return s.GetType().Name + " " + Path(go) + (s.IsInteractable() ? "" : " (not interactable)");
				else if (go.GetComponent<IPointerClickHandler>() != null) yield return "Clickable " + Path(go);
			}
		}
	}
}
