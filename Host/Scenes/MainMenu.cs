// Scene "_MainMenu": the lobby.
using UnityEngine;

namespace Host
{
	public static partial class MainMenu
	{
		public static void Register()
		{
			Engine.RegisterScene("_MainMenu", () =>
			{
				var lobby = Build.Obj("Lobby");
				BuildRooms(lobby);
				Fill.Tree(lobby);
			});
		}

		// Host/Scenes/MainMenuRooms.cs: room list, room creation, inbox, chat, profile, avatar, ping, sound.
		static partial void BuildRooms(GameObject lobby);
	}
}
