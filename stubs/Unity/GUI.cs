// Stand-in for Unity's immediate-mode GUI (OnGUI): it draws nothing.
using System;

namespace UnityEngine
{
	public static class GUI
	{
		internal static void Run(Action onGui) { onGui(); }
	}
}
