// What the Unity editor holds in scene and prefab files, made in code: objects, widgets wired as the inspector wires
// them (persistent listeners), and Fill, which gives every null UnityEngine.Object field of the game's components the
// scene's own object of that type or a blank placeholder, as a scene whose art is missing would have.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	/// <summary>
	/// Static helpers that create scene objects and UI widgets in code, each returning the new
	/// component or object so callers can keep wiring it.
	/// </summary>
	public static class Build
	{
		/// <summary>
		/// Creates a GameObject and, when a parent is given, places it under that parent; with a
		/// null parent it stays at the root of the scene being built.
		/// </summary>
		public static GameObject Obj(string name, Transform parent = null)
		{
			var go = new GameObject(name);
			// Passing false to SetParent keeps the child's local position, rotation and scale as
			// they are, so it is laid out relative to the parent.
			if (parent != null) go.transform.SetParent(parent, false);
			return go;
		}

		public static T Obj<T>(string name, Transform parent = null) where T : Component
		{
			// Every component gets a fresh object of its own; callers reach that object through
			// .gameObject.
			return Obj(name, parent).AddComponent<T>();
		}

		/// <summary>A prefab: built once, belongs to no scene, is served by Resources.Load (and PhotonNetwork.Instantiate) under its path.</summary>
		public static void Prefab(string path, Func<GameObject> build)
		{
			// The factory builds the object, names it after the last path segment and fills its
			// empty references. For "UI/error" the name is "error"; a path with no '/' gives
			// LastIndexOf -1, so Substring(0) keeps the whole path.
			Engine.RegisterResource(path, () =>
			{
				GameObject go = build();
				go.name = path.Substring(path.LastIndexOf('/') + 1);
				// Fill runs after the build delegate, and Fill only touches null fields, so
				// anything the delegate wired is kept.
				Fill.Tree(go);
				return go;
			});
		}

		public static Text Label(string name, Transform parent, string text = "")
		{
			var t = Obj<Text>(name, parent);
			t.text = text;
			return t;
		}

		/// <summary>A button calling target.method (with an optional argument) when clicked, as the inspector wires it.</summary>
		public static Button Button(string name, Transform parent, UnityEngine.Object target, string method, object argument = null)
		{
			var b = Obj<Button>(name, parent);
			// The caption is a child Text named "Text" that shows the button's name; callers find
			// it later with GetComponentInChildren<Text>.
			Label("Text", b.transform, name);
			// A null target leaves onClick with no listener, for callers that wire the click
			// themselves after adding the target component.
			if (target != null) b.onClick.AddPersistentListener(target, method, argument);
			return b;
		}

		public static Toggle Toggle(string name, Transform parent, bool isOn = false)
		{
			var t = Obj<Toggle>(name, parent);
			Label("Label", t.transform, name);
			t.isOn = isOn;
			return t;
		}

		public static InputField Input(string name, Transform parent, int characterLimit = 0)
		{
			var f = Obj<InputField>(name, parent);
			// The child label becomes the field's textComponent; a characterLimit of 0 means the
			// length is unlimited.
			f.textComponent = Label("Text", f.transform);
			f.characterLimit = characterLimit;
			return f;
		}
	}

	public static class Fill
	{
		/// <summary>Fills the game's components of a prefab or of every root of the scene being built.</summary>
		public static void Tree(params GameObject[] roots)
		{
			// Takes the components under every root, inactive ones included, so hidden panels are
			// filled too. The list also grows as Placeholder adds new components, so later lookups
			// can find them.
			var own = roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).ToList();
			// Iterates a copy, because Placeholder appends to own during the loop and enumerating
			// the list itself would then throw.
			foreach (var c in own.ToList())
				if (IsGameType(c.GetType())) FillObject(c, c.gameObject, "", own, 0);
		}

		static bool IsGameType(Type t)
		{
			// A type without a namespace is treated as "", so global game types count as game
			// types.
			string ns = t.Namespace ?? "";
			return typeof(MonoBehaviour).IsAssignableFrom(t) && !ns.StartsWith("UnityEngine") && !ns.StartsWith("UnitySocketIO.SocketIO")
				&& t != typeof(PhotonView) && t != typeof(iTween);
		}

		static void FillObject(object target, GameObject owner, string path, List<Component> own, int depth)
		{
			// Walks from the concrete type up to, but not including, MonoBehaviour. DeclaredOnly
			// on each level means each field is seen exactly once, and private fields of base
			// classes are reached.
			for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				// Levels declared in UnityEngine or in the Photon namespace are skipped, so a game
				// class derived from such a base is filled only in its own fields.
				if (t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace == "Photon")) continue;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// These are Unity's serialization rules: a field counts only if it is public
					// or marked [SerializeField], and neither readonly nor [NonSerialized].
					if (f.IsInitOnly || f.IsNotSerialized || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					// The path names the placeholder; for example, field Password inside field
					// login becomes "login.Password".
					string name = path + f.Name;
					object value = f.GetValue(target);
					Type ft = f.FieldType;
					if (typeof(UnityEngine.Object).IsAssignableFrom(ft))
					{
						// The cast makes the null test go through UnityEngine.Object's equality
						// operator rather than a plain reference check.
						if ((UnityEngine.Object)value == null)
						{
							var made = Placeholder(ft, name, owner, own, depth);
							// Placeholder returns null for types it cannot make, and the field is
							// then left empty.
							if (made != null) f.SetValue(target, made);
						}
					}
					else if (value != null && depth < 4 && !ft.IsPrimitive && !ft.IsEnum && ft != typeof(string) && ft.IsSerializable && !(value is Delegate))
					{
						// Non-null nested values are entered to a depth of 4. Each class element
						// of a list gets a path with its index, so element 2 of "seats" becomes
						// "seats2.". A plain class value is entered unless it is a UnityEvent.
						if (value is IList list)
						{
							for (int i = 0; i < list.Count; i++)
								if (list[i] != null && !(list[i] is UnityEngine.Object) && list[i].GetType().IsClass && list[i].GetType() != typeof(string))
									FillObject(list[i], owner, name + i + ".", own, depth + 1);
						}
						else if (ft.IsClass && !typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(ft))
							FillObject(value, owner, name + ".", own, depth + 1);
					}
				}
			}
		}

		/// <summary>
		/// The path decides what is made: if it contains "prefab" or "template" in any case (for
		/// example "goPrefab" or "betUI.prefab"), the result is a sceneless asset. Otherwise it is
		/// a child of the owning object.
		/// </summary>
		static UnityEngine.Object Placeholder(Type type, string name, GameObject owner, List<Component> own, int depth)
		{
			bool asset = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;
			if (type == typeof(GameObject)) return asset ? Engine.Asset(() => new GameObject(name)) : Build.Obj(name, owner.transform);
			// Any Transform field gets a new child object and that child's transform.
			if (typeof(Transform).IsAssignableFrom(type)) return Build.Obj(name, owner.transform).transform;
			// Every texture field gets a blank 2×2 Texture2D named after the field path.
			if (typeof(Texture).IsAssignableFrom(type)) return new Texture2D(2, 2) { name = name };
			if (type == typeof(Sprite)) return new Sprite { name = name };
			if (typeof(Component).IsAssignableFrom(type))
			{
				// An abstract component type cannot be added, so the field stays null.
				if (type.IsAbstract) return null;
				if (!asset && IsGameType(type))
				{
					// A non-asset field of a game type reuses the first component of that type, or
					// a subclass of it, already in the tree. This way references between scripts
					// point at the scene's one instance, such as the lobby's MainPlayfab.
					var existing = own.FirstOrDefault(c => type.IsInstanceOfType(c));
					if (existing != null) return existing;
				}
				Component made = asset ? Engine.Asset(() => MakeComponent(type, name, null)) : MakeComponent(type, name, owner.transform);
				// The new component is recorded, so later fields of the same type reuse it instead
				// of making another.
				own.Add(made);
				// New game components are filled in turn, but only below depth 3. A field met at
				// depth 2 gets a component filled at depth 3; one met at depth 3 is left unfilled,
				// which ends chains of scripts creating one another.
				if (IsGameType(type) && depth < 3) FillObject(made, made.gameObject, "", own, depth + 1);
				return made;
			}
			// Any other Object type needs a public parameterless constructor; otherwise the result
			// is null.
			if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
			var blank = (UnityEngine.Object)Activator.CreateInstance(type);
			blank.name = name;
			return blank;
		}

		static Component MakeComponent(Type type, string name, Transform parent)
		{
			var go = Build.Obj(name, parent);
			var c = go.AddComponent(type);
			// This mirrors Build.Button and Build.Input: selectables get a "Text" caption child,
			// and an InputField's child label becomes its textComponent.
			if (c is Selectable && !(c is InputField)) Build.Label("Text", go.transform, name);
			if (c is InputField field) field.textComponent = Build.Label("Text", go.transform);
			return c;
		}
	}
}
