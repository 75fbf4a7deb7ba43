// Scenes of the older part.
using UnityEngine;

namespace Host
{
	public static class Older
	{
		public static void Register()
		{
		}
	}
}
