// The build's scenes, in build order (SceneManager.LoadScene(0) is the first), and the prefabs they load.
namespace Host
{
	public static class Stage
	{
		public static void RegisterAll()
		{
			MainMenu.Register();
			Table.Register();
			Older.Register();
			Demos.Register();
			Tools.Register();
		}
	}
}
