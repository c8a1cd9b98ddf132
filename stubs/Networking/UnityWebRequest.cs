// Stand-in for UnityEngine.Networking (UnityWebRequest, WWWForm, DownloadHandler): real HTTP POST through HttpClient, only to the hosts the GAME_SERVER_HOSTS setting maps to this machine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public string text { get; internal set; } = "";
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation { }

	public class UnityWebRequest
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		string m_url;
		WWWForm m_form;
		public DownloadHandler downloadHandler { get; private set; } = new DownloadHandler();
		public string error { get; private set; }
		public bool isError { get { return error != null; } }

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			return new UnityWebRequest { m_url = uri, m_form = formData };
		}

		// Starts the request; it ends at the end of this frame (the frame waits for the answer, so runs
		// repeat), and a coroutine yielding the operation goes on at the next frame.
		public UnityWebRequestAsyncOperation Send()
		{
			UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation();
			Task<HttpResponseMessage> task = null;
			string target = MapUrl(m_url);
			if (target == null)
				error = "Cannot resolve destination host";
			else
			{
				try { task = s_client.PostAsync(target, new FormUrlEncodedContent(m_form != null ? m_form.fields : new List<KeyValuePair<string, string>>())); }
				catch (Exception e) { error = e.Message; }
			}
			StubServices.NextFrame.Post(() => {
				if (task != null)
				{
					try
					{
						HttpResponseMessage res = task.GetAwaiter().GetResult();
						downloadHandler.text = res.Content.ReadAsStringAsync().GetAwaiter().GetResult();
					}
					catch (Exception e) { error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host"; }
				}
				op.Finish();
			});
			return op;
		}

		// GAME_SERVER_HOSTS, e.g. "coupon.example=127.0.0.1:5080,rewards.example=127.0.0.1:5080", maps a
		// host the game names to a loopback address and port. Any other host is refused without a call.
		static string MapUrl(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
				return null;
			string setting = Environment.GetEnvironmentVariable("GAME_SERVER_HOSTS") ?? "";
			foreach (string entry in setting.Split(','))
			{
				string[] kv = entry.Split('=');
				if (kv.Length != 2 || !string.Equals(kv[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
					continue;
				string[] hp = kv[1].Trim().Split(':');
				int port = uri.Port;
				if (hp.Length > 1 && !int.TryParse(hp[1], out port))
					return null;
				if (hp[0] != "127.0.0.1" && hp[0] != "localhost")
					return null;
				return new UriBuilder(uri) { Host = hp[0], Port = port }.Uri.ToString();
			}
			return null;
		}
	}
}
