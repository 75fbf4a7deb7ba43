// Scene "_MainMenu", second part: rooms and the lobby's social panels.
using UnityEngine;

namespace Host
{
	public static partial class MainMenu
	{
		static partial void BuildRooms(GameObject lobby)
		{
		}
	}
}
