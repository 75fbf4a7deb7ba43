// Scenes of the table part.
using UnityEngine;

namespace Host
{
	public static class Table
	{
		public static void Register()
		{
		}
	}
}
