// Scenes of the demos part.
using UnityEngine;

namespace Host
{
	public static class Demos
	{
		public static void Register()
		{
		}
	}
}
