// Stand-in for the Unity player loop: steps frames on a clock (real time for the Host, faster for tests) and sends
// the MonoBehaviour messages in Unity's order: Awake, OnEnable, Start, FixedUpdate, Update, coroutines, LateUpdate,
// OnGUI, end of frame, OnDisable, OnDestroy. Work from other threads is posted to it and runs on the loop's thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> live = new List<GameObject>();
		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastReal;
		static float fixedAccumulator;
		internal static int deferAwake;
		internal static int mainThread = Thread.CurrentThread.ManagedThreadId;
		/// <summary>True while the frame is drawn: OnGUI and the end of the frame.</summary>
		internal static bool Drawing;

		/// <summary>Game seconds per real second.</summary>
		public static float Speed = 1f;
		/// <summary>Real seconds between frames when the loop runs on its own.</summary>
		public static float FrameInterval = 1f / 60f;
		/// <summary>Debug.Log lines are echoed to standard error.</summary>
		public static bool EchoLog = true;

		/// <summary>Raised once a frame on the loop's thread, before Update.</summary>
		public static event Action Frame;

		/// <summary>Runs the action on the loop's thread at the start of the next frame.</summary>
		public static void Post(Action action) { posted.Enqueue(action); }

		/// <summary>Host: a scene, by the build order of registration, built by creating its root GameObjects.</summary>
		public static void RegisterScene(string name, Action build) { Scenes.registry.Add(new KeyValuePair<string, Action>(name, build)); }

		/// <summary>Host: an asset that Resources.Load (and PhotonNetwork.Instantiate) serve under a path; built on first use.</summary>
		public static void RegisterResource(string path, Func<Object> build) { Resources.registry[path] = build; }

		/// <summary>Host: builds an asset (a prefab): its GameObjects belong to no scene and get no messages.</summary>
		public static T Asset<T>(Func<T> build)
		{
			Scenes.assetMode++;
			try { return build(); }
			finally { Scenes.assetMode--; }
		}

		/// <summary>Host: the application goes to the background (true) or comes back (false): OnApplicationPause on the running scripts.</summary>
		public static void Pause(bool pause) { foreach (var mb in Behaviours()) if (Runs(mb)) Messages.Call(mb, "OnApplicationPause", pause); }

		/// <summary>Host: the roots kept by DontDestroyOnLoad.</summary>
		public static GameObject[] DontDestroyRoots() { return Scenes.dontDestroy.roots.Where(g => !g.destroyed).ToArray(); }

		internal static IEnumerable<GameObject> LiveObjects() { return live.Where(g => !g.destroyed).ToList(); }
		internal static void Register(GameObject go) { live.Add(go); }

		/// <summary>Steps one frame on the real clock (times Speed).</summary>
		public static void Step()
		{
			double now = clock.Elapsed.TotalSeconds;
			float dt = (float)((now - lastReal) * Speed);
			lastReal = now;
			Step(Mathf.Clamp(dt, 0.0001f, Time.maximumDeltaTime));
		}

		/// <summary>Runs frames until the condition holds or the real timeout passes; true if it held.</summary>
		public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
		{
			var until = clock.Elapsed.TotalSeconds + timeoutSeconds;
			while (!condition())
			{
				if (clock.Elapsed.TotalSeconds > until) return false;
				Thread.Sleep((int)(FrameInterval * 1000));
				Step();
			}
			return true;
		}

		/// <summary>Runs frames for the given game seconds.</summary>
		public static void RunFor(float gameSeconds)
		{
			float end = Time.time + gameSeconds;
			RunUntil(() => Time.time >= end, gameSeconds / Math.Max(Speed, 0.001f) + 5f);
		}

		public static void Step(float dt)
		{
			mainThread = Thread.CurrentThread.ManagedThreadId;
			Time.BeginFrame(dt);
			while (posted.TryDequeue(out var action)) Guard(action);
			Scenes.ProcessLoads();
			Guard(() => Frame?.Invoke());
			// As Unity: scripts made during the Start pass (instantiated in a Start) also start before any Update.
			for (int round = 0; round < 10; round++)
			{
				var due = Behaviours().Where(mb => !mb.started && Runs(mb)).ToList();
				if (due.Count == 0) break;
				foreach (var mb in due)
					if (!mb.started && Runs(mb)) { mb.started = true; Messages.CallStart(mb); }
			}
			fixedAccumulator += dt;
			int fixedSteps = 0;
			while (fixedAccumulator >= Time.fixedDeltaTime && fixedSteps++ < 5)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				foreach (var mb in Behaviours()) if (Runs(mb) && mb.started) Messages.Call(mb, "FixedUpdate", null);
			}
			fixedAccumulator = Math.Min(fixedAccumulator, Time.fixedDeltaTime);
			foreach (var mb in Behaviours()) if (Runs(mb) && mb.started) Messages.Call(mb, "Update", null);
			foreach (var mb in Behaviours()) RunInvokes(mb);
			foreach (var mb in Behaviours())
				foreach (var c in mb.coroutines.ToList()) c.Advance();
			foreach (var mb in Behaviours()) if (Runs(mb) && mb.started) Messages.Call(mb, "LateUpdate", null);
			Drawing = true;
			foreach (var mb in Behaviours()) if (Runs(mb) && mb.started) Messages.CallGUI(mb);
			foreach (var mb in Behaviours())
				foreach (var c in mb.coroutines.ToList()) c.EndOfFrame();
			Drawing = false;
			ProcessDestroys();
		}

		static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.awakened && mb.gameObject.activeInHierarchy; }

		static List<MonoBehaviour> Behaviours()
		{
			live.RemoveAll(g => g.destroyed);
			var list = new List<MonoBehaviour>();
			foreach (var go in live.ToList())
				foreach (var c in go.components)
					if (c is MonoBehaviour mb && !mb.destroyed) list.Add(mb);
			return list;
		}

		internal static void Guard(Action action)
		{
			try { action(); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
		}

		// Awake and OnEnable for every component of an active hierarchy that has not had them.
		internal static void Awaken(GameObject go)
		{
			if (!go.IsLive || !go.activeInHierarchy || deferAwake > 0) return;
			foreach (var c in go.components.ToList())
				if (!c.destroyed && go.activeInHierarchy) AwakenComponent(c);
			foreach (var child in go.transform.children.ToList())
				if (!child.destroyed) Awaken(child.gameObject);
		}

		internal static void AwakenComponent(Component c)
		{
			if (!(c is Behaviour b)) return;
			if (!b.awakened)
			{
				b.awakened = true;
				if (b is MonoBehaviour mb) Messages.Call(mb, "Awake", null);
			}
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Enable(b);
		}

		internal static void Enable(Behaviour b)
		{
			if (b.enabledCalled) return;
			b.enabledCalled = true;
			if (b is MonoBehaviour mb) Messages.Call(mb, "OnEnable", null);
		}

		internal static void Disable(Behaviour b)
		{
			if (!b.enabledCalled) return;
			b.enabledCalled = false;
			if (b is MonoBehaviour mb) Messages.Call(mb, "OnDisable", null);
		}

		// A hierarchy going inactive: OnDisable, and its coroutines stop.
		internal static void Deactivate(GameObject go)
		{
			foreach (var child in go.transform.children.ToList())
				if (child.gameObject.activeSelf) Deactivate(child.gameObject);
			foreach (var c in go.components.ToList())
				if (c is Behaviour b)
				{
					Disable(b);
					if (b is MonoBehaviour mb) mb.StopAllCoroutines();
				}
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			lock (pendingDestroy) pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		static void ProcessDestroys()
		{
			List<Object> due;
			lock (pendingDestroy)
			{
				due = pendingDestroy.Where(p => p.Value <= Time.time).Select(p => p.Key).ToList();
				pendingDestroy.RemoveAll(p => p.Value <= Time.time);
			}
			foreach (var obj in due) DestroyNow(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go) DestroyTree(go, true);
			else if (obj is Transform tr) DestroyTree(tr.gameObject, true);
			else if (obj is Component c)
			{
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyTree(GameObject go, bool detach)
		{
			if (go.destroyed) return;
			foreach (var child in go.transform.children.ToList()) DestroyTree(child.gameObject, false);
			foreach (var c in go.components.ToList()) DestroyComponent(c);
			if (detach)
			{
				if (go.transform.parent == null) go.sceneData?.roots.Remove(go);
				else go.transform.SetParentRaw(null);
			}
			go.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is Behaviour b)
			{
				Disable(b);
				if (b is MonoBehaviour mb)
				{
					mb.StopAllCoroutines();
					mb.invokes.Clear();
					if (b.awakened) Messages.Call(mb, "OnDestroy", null);
				}
			}
			c.destroyed = true;
		}

		internal class Invocation
		{
			internal readonly string method;
			internal readonly float rate;
			internal float due;
			internal Invocation(MonoBehaviour mb, string method, float time, float rate)
			{
				this.method = method; this.rate = rate; due = Time.time + time;
			}
		}

		static void RunInvokes(MonoBehaviour mb)
		{
			foreach (var inv in mb.invokes.ToList())
			{
				if (inv.due > Time.time || mb.destroyed) continue;
				if (inv.rate > 0f) inv.due += Math.Max(inv.rate, 0.001f);
				else mb.invokes.Remove(inv);
				Messages.Call(mb, inv.method, null);
			}
		}
	}

	// The messages found by name, as Unity finds them: any access level, in the class or a base class.
	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo Find(Type type, string name)
		{
			lock (cache)
			{
				if (cache.TryGetValue((type, name), out var m)) return m;
				for (Type t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
				return cache[(type, name)] = m;
			}
		}

		internal static bool Call(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? new object[0] : new[] { arg };
			Engine.Guard(() =>
			{
				object result = m.Invoke(mb, args);
				if (result is System.Collections.IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
			});
			return true;
		}

		internal static void CallStart(MonoBehaviour mb) { Call(mb, "Start", null); }

		internal static void CallGUI(MonoBehaviour mb)
		{
			if (Find(mb.GetType(), "OnGUI") != null) GUI.Run(() => Call(mb, "OnGUI", null));
		}
	}
}
