// Stand-in for the Unity player: registers the scenes and prefabs (engine assets, which are not written), starts a
// scene and runs the engine loop in real time, reading the user's touches as typed lines on standard input.
// One Host process is one player's device.
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
	public static class Program
	{
		const string Usage = "Host [--scene NAME] [--server URL] [--fb-id ID] [--fb-name NAME] [--fb-email EMAIL] [--profile DIR] [--speed X]";

		public static int Main(string[] args)
		{
			string scene = "_MainMenu";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				string value = args[i + 1];
				switch (args[i])
				{
					case "--scene": scene = value; break;
					case "--server": StandIn.Settings.Server = value; break;
					case "--fb-id": StandIn.Settings.FacebookId = value; break;
					case "--fb-name": StandIn.Settings.FacebookName = value; break;
					case "--fb-email": StandIn.Settings.FacebookEmail = value; break;
					case "--profile": StandIn.Settings.Profile = value; break;
					case "--speed": Engine.Speed = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
					default: Console.Error.WriteLine(Usage); return 2;
				}
			}
			if (args.Length % 2 != 0) { Console.Error.WriteLine(Usage); return 2; }

			Stage.RegisterAll();
			SceneManager.LoadScene(scene);
			new Thread(Touch.ReadInput) { IsBackground = true }.Start();
			Engine.Frame += Touch.OnFrame;
			while (!Touch.Quit)
			{
				Thread.Sleep((int)(Engine.FrameInterval * 1000));
				Engine.Step();
			}
			return 0;
		}
	}
}
