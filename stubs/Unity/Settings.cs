// Stand-in settings: where every stand-in client finds the server stand-in and who this Host's player is.
// No fixed address: the defaults point at this machine (loopback); the Host's options or the environment set them.
using System;

namespace StandIn
{
	public static class Settings
	{
		public static string Server = Env("STANDIN_SERVER", "http://127.0.0.1:7777");
		public static string FacebookId = Env("STANDIN_FB_ID", "1000");
		public static string FacebookName = Env("STANDIN_FB_NAME", "Player");
		public static string FacebookEmail = Env("STANDIN_FB_EMAIL", "player@example.com");
		public static string Profile = Env("STANDIN_PROFILE", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "standin-profile"));

		static string Env(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}
	}
}
