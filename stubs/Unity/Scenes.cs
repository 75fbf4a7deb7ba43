// Stand-in for Unity's SceneManager and Resources: scenes and prefabs are engine assets, so they are served from a
// registry that the Host fills (a scene is a builder of its root GameObjects; a resource is an asset object, or a file
// under a resource folder for text). LoadScene single and additive, UnloadSceneAsync, DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal class SceneData
	{
		internal string name;
		internal int index = -1;
		internal readonly List<GameObject> roots = new List<GameObject>();
	}

	internal static class Scenes
	{
		internal static readonly List<KeyValuePair<string, Action>> registry = new List<KeyValuePair<string, Action>>();
		internal static readonly List<SceneData> loaded = new List<SceneData> { new SceneData { name = "" } };
		internal static readonly SceneData dontDestroy = new SceneData { name = "DontDestroyOnLoad" };
		static readonly List<Action> queue = new List<Action>();
		internal static SceneData active = loaded[0], building;
		internal static int assetMode;

		internal static SceneData SceneForNewObject() { return assetMode > 0 ? null : building ?? active; }

		internal static void DontDestroy(Object target)
		{
			GameObject go = (target as GameObject ?? (target as Component)?.gameObject)?.transform.root.gameObject;
			if (go == null || go.sceneData == null) return;
			go.sceneData.roots.Remove(go);
			MoveTree(go, dontDestroy);
			dontDestroy.roots.Add(go);
		}

		internal static void MoveTree(GameObject go, SceneData scene)
		{
			go.sceneData = scene;
			foreach (Transform child in go.transform.children) MoveTree(child.gameObject, scene);
		}

		internal static int IndexOf(string name) { return registry.FindIndex(p => p.Key == name); }

		internal static AsyncOperation Queue(Action work)
		{
			var op = new AsyncOperation();
			lock (queue) queue.Add(() => { work(); op.Complete(); });
			return op;
		}

		internal static void ProcessLoads()
		{
			List<Action> due;
			lock (queue) { due = queue.ToList(); queue.Clear(); }
			foreach (var work in due) Engine.Guard(work);
		}

		internal static void Load(int index, LoadSceneMode mode)
		{
			if (index < 0 || index >= registry.Count) { Debug.LogError("Scene with build index " + index + " couldn't be loaded: it is not registered"); return; }
			if (mode == LoadSceneMode.Single)
			{
				foreach (var scene in loaded.ToList()) Unload(scene);
			}
			var data = new SceneData { name = registry[index].Key, index = index };
			loaded.Add(data);
			if (mode == LoadSceneMode.Single || active == null) active = data;
			building = data;
			Engine.deferAwake++;
			try { registry[index].Value(); }
			finally { Engine.deferAwake--; building = null; }
			foreach (var root in data.roots.ToList()) Engine.Awaken(root);
			SceneManager.RaiseLoaded(new Scene(data), mode);
		}

		internal static void Unload(SceneData scene)
		{
			foreach (var root in scene.roots.ToList()) Engine.DestroyNow(root);
			loaded.Remove(scene);
			if (active == scene) active = loaded.FirstOrDefault();
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal readonly SceneData data;
		internal Scene(SceneData data) { this.data = data; }
		public string name { get { return data?.name; } }
		public int buildIndex { get { return data?.index ?? -1; } }
		public bool isLoaded { get { return data != null && Scenes.loaded.Contains(data); } }
		public bool IsValid() { return data != null; }
		public GameObject[] GetRootGameObjects() { return data == null ? new GameObject[0] : data.roots.Where(g => !g.destroyed).ToArray(); }
		public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
		public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
		public override bool Equals(object o) { return o is Scene s && s.data == data; }
		public override int GetHashCode() { return data?.GetHashCode() ?? 0; }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }

		public static int sceneCount { get { return Scenes.loaded.Count; } }
		public static Scene GetActiveScene() { return new Scene(Scenes.active); }
		public static Scene GetSceneAt(int index) { return new Scene(Scenes.loaded[index]); }
		public static Scene GetSceneByName(string name) { return new Scene(Scenes.loaded.FirstOrDefault(s => s.name == name)); }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
		public static void LoadScene(int sceneBuildIndex) { LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Scenes.Queue(() => Scenes.Load(Scenes.IndexOf(sceneName), mode)); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Scenes.Queue(() => Scenes.Load(sceneBuildIndex, mode)); }

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			// Unloading the last loaded scene goes ahead here and leaves the active scene null,
			// unlike Unity, which refuses to unload the only loaded scene.
			return Scenes.Queue(() => { if (scene.data != null) Scenes.Unload(scene.data); });
		}

		[Obsolete("Use SceneManager.UnloadSceneAsync.")]
		public static bool UnloadScene(string sceneName)
		{
			Scene scene = GetSceneByName(sceneName);
			if (scene.data != null) Scenes.Unload(scene.data);
			return scene.data != null;
		}
	}
}

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string content;
		public TextAsset(string text) { content = text; }
		public string text { get { return content; } }
		/// <summary>
		/// These bytes are the text re-encoded as UTF-8, not the file's raw bytes as in Unity, so a
		/// byte order mark or bytes that are not valid UTF-8 do not come back as they were.
		/// </summary>
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(content); } }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Func<Object>> registry = new Dictionary<string, Func<Object>>();
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		/// <summary>Folders whose files are the text assets of Resources (path without extension).</summary>
		public static readonly List<string> Folders = new List<string> { Path.Combine(AppContext.BaseDirectory, "Resources") };

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = Find(path);
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			// Only registered assets are listed, so text files in the resource folders are never
			// returned, and a path that names one asset rather than a folder gives nothing;
			// Unity's LoadAll returns the assets of the folder or file at that path.
			string prefix = path.TrimEnd('/') + "/";
			return registry.Keys.Where(k => k.StartsWith(prefix)).OrderBy(k => k).Select(k => Load<T>(k)).Where(a => a != null).ToArray();
		}

		static Object Find(string path)
		{
			lock (cache)
			{
				if (cache.TryGetValue(path, out var asset)) return asset;
				if (registry.TryGetValue(path, out var build))
				{
					Scenes.assetMode++;
					try { asset = build(); }
					finally { Scenes.assetMode--; }
				}
				else
				{
					string file = Folders.SelectMany(f => Directory.Exists(Path.GetDirectoryName(Path.Combine(f, path)))
						? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(f, path)), Path.GetFileName(path) + ".*") : new string[0]).FirstOrDefault();
					if (file != null) asset = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
				}
				if (asset != null) cache[path] = asset;
				return asset;
			}
		}
	}
}
