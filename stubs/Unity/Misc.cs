// Stand-in for Unity's Time (the loop's clock), Debug (raising Application.logMessageReceived), Application, Screen,
// Input (pointer state that the Host sets from the user's touches) and the inspector attributes.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch real = Stopwatch.StartNew();

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get; private set; }
		/// <summary>
		/// This counts from the first use of this class, not from application start as Unity's
		/// does.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)real.Elapsed.TotalSeconds; } }

		/// <summary>
		/// dt is used as passed in, while Unity clamps deltaTime to maximumDeltaTime, which this
		/// method never reads.
		/// </summary>
		internal static void BeginFrame(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }

		static void Write(LogType type, object message, string stack = null)
		{
			string text = message == null ? "Null" : message.ToString();
			Application.Raise(text, stack ?? "", type);
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			if (Engine.EchoLog) Console.Error.WriteLine("[" + type + "] " + condition + (type == LogType.Exception ? "\n" + stackTrace : ""));
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		public static string version { get; set; } = "1.0";
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// This is always LinuxPlayer, whatever machine runs the code.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string persistentDataPath { get { System.IO.Directory.CreateDirectory(StandIn.Settings.Profile); return StandIn.Settings.Profile; } }

		/// <summary>Nothing opens here: the stand-in keeps the last URL asked for.</summary>
		public static string lastOpenedURL { get; private set; }
		public static void OpenURL(string url) { lastOpenedURL = url; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>The pointer as the Host's touches leave it.</summary>
	public static class Input
	{
		internal static bool held, down, up;
		internal static int frame;

		public static Vector3 mousePosition { get; set; }

		/// <summary>Host: presses or releases the pointer at a screen position; Down/Up last for the next frame.</summary>
		public static void SetPointer(Vector3 position, bool pressed)
		{
			mousePosition = position;
			if (pressed != held) { down = pressed; up = !pressed; frame = Time.frameCount + 1; }
			held = pressed;
		}

		/// <summary>
		/// Only button 0 exists here, so the right and middle buttons always read false, unlike in
		/// Unity.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down && Time.frameCount <= frame; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up && Time.frameCount <= frame; }
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
	}
}
