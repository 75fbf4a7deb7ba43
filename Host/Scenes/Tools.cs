// Scenes of the tools part.
using UnityEngine;

namespace Host
{
	public static class Tools
	{
		public static void Register()
		{
		}
	}
}
