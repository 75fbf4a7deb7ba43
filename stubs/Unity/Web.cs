// Stand-in for Unity's WWW (fetches an http URL on a loopback host, or a file:// path; other hosts cannot be reached
// from here), and the UnityEngine.Networking and UnityEngine.CrashReportHandler namespaces that scripts name.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient http = new HttpClient();
		volatile bool done;
		byte[] data = new byte[0];
		string failure;

		public WWW(string url)
		{
			Task.Run(async () =>
			{
				try
				{
					var uri = new Uri(url);
					if (uri.IsFile) data = File.ReadAllBytes(uri.LocalPath);
					else if (!uri.IsLoopback) failure = "Cannot resolve destination host";
					else
					{
						using (HttpResponseMessage response = await http.GetAsync(uri))
						{
							data = await response.Content.ReadAsByteArrayAsync();
							if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
				catch (Exception e) { failure = e is FileNotFoundException || e is DirectoryNotFoundException ? "Couldn't open file " + url : e.Message; }
				done = true;
			});
		}

		public bool isDone { get { return done; } }
		public string error { get { return done ? failure : null; } }
		public override bool keepWaiting { get { return !done; } }

		/// <summary>A new texture of the downloaded image (PNG); anything else gives a blank placeholder.</summary>
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				if (done) t.LoadImage(data);
				return t;
			}
		}
	}
}

namespace UnityEngine.Networking
{
	/// <summary>Named by a script's using line only; nothing of it is called.</summary>
	public class UnityWebRequest { }
}

namespace UnityEngine.CrashReportHandler
{
	/// <summary>Named by scripts' using lines only; nothing of it is called.</summary>
	public static class CrashReportHandler { }
}
