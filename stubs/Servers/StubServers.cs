// Stand-in for the game's coupon and reward web servers (/GameData/CouponCheck.aspx, /GameData/GameReward.aspx): a small local HTTP server on 127.0.0.1 answering from a fixed table; like the servers, it keeps its records (the codes it has redeemed, the players it has rewarded) in a file of its own, Application.persistentDataPath/stubservers.txt.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;

public static class StubServers
{
	// Coupon code (16 characters, form field "coupon") -> coupon group the game knows ("01".."04"). Reply "OK<group>", or "ERR"
	// for an unknown code or one already redeemed.
	public static readonly Dictionary<string, string> coupons = new Dictionary<string, string>
	{
		{ "COUPON0000000001", "01" },
		{ "COUPON0000000002", "02" },
		{ "COUPON0000000003", "03" },
		{ "COUPON0000000004", "04" },
	};

	// Game id (form field "gameid") -> gems granted, once per player (form field "idx"). Reply the gem count, "0" when none.
	public static readonly Dictionary<string, int> rewards = new Dictionary<string, int>
	{
		{ "1301", 100 },
	};

	public class Handle
	{
		readonly HttpListener m_listener = new HttpListener();
		readonly object m_lock = new object();
		public int port { get; private set; }

		// The GAME_SERVER_HOSTS value that sends the game's two hosts here.
		public string hostsSetting { get { return "coupon.example=127.0.0.1:" + port + ",rewards.example=127.0.0.1:" + port; } }

		internal Handle(int port)
		{
			this.port = port;
			m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			m_listener.Start();
			Task.Run(Loop);
		}

		public void Stop()
		{
			if (m_listener.IsListening)
				m_listener.Stop();
			m_listener.Close();
		}

		async Task Loop()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = await m_listener.GetContextAsync(); }
				catch (Exception) { return; }
				try { Answer(ctx); }
				catch (Exception) { try { ctx.Response.Abort(); } catch (Exception) { } }
			}
		}

		// Adds a record ("coupon <code>", "reward <game>/<idx>") to the records file; false if it is there already.
		bool Record(string record)
		{
			string file = Path.Combine(UnityEngine.Application.persistentDataPath, "stubservers.txt");
			lock (m_lock)
			{
				if (File.Exists(file) && File.ReadAllLines(file).Contains(record))
					return false;
				File.AppendAllLines(file, new[] { record });
				return true;
			}
		}

		void Answer(HttpListenerContext ctx)
		{
			string body;
			using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
				body = r.ReadToEnd();
			NameValueCollection form = HttpUtility.ParseQueryString(body);
			string path = ctx.Request.Url.AbsolutePath;
			string reply = null;
			if (ctx.Request.HttpMethod == "POST" && string.Equals(path, "/GameData/CouponCheck.aspx", StringComparison.OrdinalIgnoreCase))
			{
				string group;
				string code = (form["coupon"] ?? "").Trim();
				reply = coupons.TryGetValue(code, out group) && Record("coupon " + code) ? "OK" + group : "ERR";
			}
			else if (ctx.Request.HttpMethod == "POST" && string.Equals(path, "/GameData/GameReward.aspx", StringComparison.OrdinalIgnoreCase))
			{
				int gems;
				string idx = form["idx"] ?? "";
				string game = form["gameid"] ?? "";
				if (idx.Length > 0 && rewards.TryGetValue(game, out gems) && Record("reward " + game + "/" + idx))
					reply = gems.ToString();
				else
					reply = "0";
			}
			byte[] bytes = Encoding.UTF8.GetBytes(reply ?? "Not Found");
			ctx.Response.StatusCode = reply != null ? 200 : 404;
			ctx.Response.ContentType = "text/plain; charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.OutputStream.Close();
		}
	}

	// Starts both servers on http://127.0.0.1:<port>/. Stop the handle when done.
	public static Handle Start(int port) { return new Handle(port); }
}
