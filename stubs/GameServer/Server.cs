// Stand-in for the game's server: one player kept in memory, HTTP on 127.0.0.1, data files under data/.
//
// URL layout (base = http://127.0.0.1:<port>/, default port 18080):
//   POST api/<group>/<name>.json     body and reply are Base64(AES-128-CBC(JSON)) with the client's key ("dev-key-1",
//                                    IV "dev-iv-012345678"); every error is HTTP 200 with status_code/error_code inside.
//   GET|POST webview/<path>.html     plain HTML from data/webview/<path>.html (news/list, news/detail/<id>, help/...,
//                                    twitter/login|del|transfer, support = master.json url_support).
//   GET banner/<file>                banner images (data/banner/), the banner_url of m_banner (interval.json) and
//                                    of m_gasha (gasha/list.json).
//   GET ab/                          asset host = master.json base_url_assetbundle ("<base>ab/"); the client appends
//                                    "AssetBundles/<asset_bundle_version>/Android/":
//     ab/AssetBundles/<ver>/Android/Android   manifest, JSON {"bundles":[{"name","hash","size"}]} (hash = SHA-1 hex
//                                             of the bundle file, size = its length in bytes)
//     ab/AssetBundles/<ver>/Android/<name>    a bundle: a zip archive built from data/assetbundles/<name>/; each entry
//                                             is one asset, named by its file name without extension (.json/.txt/.bytes
//                                             = TextAsset, .png = Texture2D)
//     ab/html/<file>_aos.html                 legal pages (data/html/)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class ApiError : Exception
	{
		public int Status, Code;
		public ApiError(int status, int code, string message = "") : base(message) { Status = status; Code = code; }
	}

	public class Call
	{
		public string Path;
		public JObject Req;
		public string Uuid, AppVersion, Cookie, SetCookie;
	}

	public partial class Server
	{
		public const string Key = "dev-key-1", Iv = "dev-iv-012345678";
		public const string AssetBundleVersion = "20190329";

		public PlayerState State { get; private set; }
		/// <summary>The api calls answered since the last Reset ("base/start", ...), in order.</summary>
		public ConcurrentQueue<string> Calls { get; private set; }
		public int Port { get; private set; }
		public string DataDir { get; private set; }
		public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
		/// <summary>Lowest X-App-Version the server accepts; older clients get 430/1 (version error).</summary>
		public string MinAppVersion { get; set; }
		public Action<string> Log = Console.WriteLine;

		HttpListener listener;
		Thread thread;
		readonly object gate = new object();

		public static Server Start(int port = 18080)
		{
			var server = new Server { Port = port, DataDir = Path.Combine(AppContext.BaseDirectory, "data") };
			server.State = new PlayerState();
			server.Reset();
			server.listener = new HttpListener();
			server.listener.Prefixes.Add(server.BaseUrl);
			server.listener.Start();
			server.thread = new Thread(server.Loop) { IsBackground = true, Name = "GameServer" };
			server.thread.Start();
			return server;
		}

		/// <summary>Forgets the player (a fresh, unregistered one) and the version limit.</summary>
		public void Reset()
		{
			lock (gate)
			{
				State = PlayerState.New(ReadJson("player.json"));
				MinAppVersion = null;
				Calls = new ConcurrentQueue<string>();
			}
		}

		public void Stop()
		{
			listener.Close();
			thread.Join(1000);
		}

		void Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Serve(c));
			}
		}

		void Serve(HttpListenerContext c)
		{
			string path = c.Request.Url.AbsolutePath.TrimStart('/');
			int status = 200;
			string note = "";
			byte[] body;
			try
			{
				if (path.StartsWith("api/") && path.EndsWith(".json"))
				{
					var call = new Call { Path = path.Substring(4, path.Length - 9), Req = new JObject(),
						Uuid = c.Request.Headers["X-Uuid"], AppVersion = c.Request.Headers["X-App-Version"], Cookie = c.Request.Headers["Cookie"] };
					string text = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
					if (text.Length > 0)
					{
						call.Req = JObject.Parse(Decrypt(text));
					}
					JObject res = Answer(call);
					note = " -> " + res["status_code"] + "/" + res["error_code"];
					if (call.SetCookie != null)
					{
						c.Response.AppendHeader("Set-Cookie", call.SetCookie);
					}
					c.Response.ContentType = "application/json";
					body = Encoding.UTF8.GetBytes(Encrypt(res.ToString(Formatting.None)));
				}
				else
				{
					body = StaticFile(path, c.Response);
					if (body == null)
					{
						status = 404;
						body = Encoding.UTF8.GetBytes("not found");
					}
				}
			}
			catch (Exception e)
			{
				status = 500;
				note = " " + e.Message;
				body = Encoding.UTF8.GetBytes(e.Message);
			}
			Log(c.Request.HttpMethod + " /" + path + " " + status + note);
			try
			{
				c.Response.StatusCode = status;
				c.Response.ContentLength64 = body.Length;
				c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			}
			catch (Exception) { }
		}

		JObject Answer(Call call)
		{
			JObject res;
			lock (gate)
			{
				Calls.Enqueue(call.Path);
				try
				{
					Func<Call, JObject> handler;
					if (!Handlers.TryGetValue(call.Path, out handler))
					{
						throw new ApiError(400, 1, "unknown api: " + call.Path);
					}
					if (MinAppVersion != null && VersionKey(call.AppVersion) < VersionKey(MinAppVersion))
					{
						throw new ApiError(430, 1, "please update the app");
					}
					if (!Open.Contains(call.Path) && (!State.Registered || call.Cookie == null || !call.Cookie.Contains("ssid=" + State.Ssid)))
					{
						throw new ApiError(432, 4, "session expired");
					}
					res = handler(call) ?? new JObject();
					res.Merge(Envelope(200, 0, ""), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
					if (State.LoginDay != null && State.LoginDay != Today && call.Path != "base/date")
					{
						res["date_changed_flag"] = true;
					}
				}
				catch (ApiError e)
				{
					res = Envelope(e.Status, e.Code, e.Message);
				}
			}
			return res;
		}

		static JObject Envelope(int status, int code, string message)
		{
			return new JObject {
				["date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["status_code"] = status, ["error_code"] = code,
				["reason_phrase"] = status == 200 ? "OK" : "Error", ["date_changed_flag"] = false,
				["dialog_message"] = new JObject { ["header"] = status == 200 ? "" : "Error", ["body"] = message, ["url_scheme"] = "" },
				["error_message"] = message, ["base_url_apple_review"] = "", ["url_store"] = "" };
		}

		static string Today { get { return DateTime.Now.ToString("yyyy-MM-dd"); } }

		static long VersionKey(string v)
		{
			long key = 0;
			foreach (var part in (v ?? "0").Split('.').Concat(new[] { "0", "0", "0" }).Take(3))
			{
				int n;
				int.TryParse(part, out n);
				key = key * 1000 + n;
			}
			return key;
		}

		// ---- crypto: AES-128-CBC, PKCS7, key/iv padded with NUL to 16 bytes, Base64 text ----
		static Aes NewAes()
		{
			var aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = Encoding.UTF8.GetBytes(Key.PadRight(16, '\0'));
			aes.IV = Encoding.UTF8.GetBytes(Iv.PadRight(16, '\0'));
			return aes;
		}

		public static string Encrypt(string text)
		{
			using (var aes = NewAes())
			{
				byte[] src = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(src, 0, src.Length));
			}
		}

		public static string Decrypt(string base64)
		{
			using (var aes = NewAes())
			{
				byte[] src = Convert.FromBase64String(base64.Trim());
				return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(src, 0, src.Length));
			}
		}

		// ---- data files and static content ----
		public JToken ReadJson(string name)
		{
			return JToken.Parse(File.ReadAllText(Path.Combine(DataDir, name)));
		}

		byte[] StaticFile(string path, HttpListenerResponse response)
		{
			if (path.Contains(".."))
			{
				return null;
			}
			string file = null;
			if (path.StartsWith("webview/") || path.StartsWith("banner/"))
			{
				file = Path.Combine(DataDir, path);
			}
			else if (path.StartsWith("ab/html/"))
			{
				file = Path.Combine(DataDir, path.Substring(3));
			}
			else if (path.StartsWith("ab/AssetBundles/" + AssetBundleVersion + "/Android/"))
			{
				string name = path.Substring(path.LastIndexOf('/') + 1);
				response.ContentType = "application/octet-stream";
				return name == "Android" ? Encoding.UTF8.GetBytes(Manifest().ToString(Formatting.None)) : Bundle(name);
			}
			if (file == null || !File.Exists(file))
			{
				return null;
			}
			response.ContentType = file.EndsWith(".html") ? "text/html; charset=utf-8" : file.EndsWith(".png") ? "image/png" : "application/octet-stream";
			return File.ReadAllBytes(file);
		}

		JObject Manifest()
		{
			var bundles = new JArray();
			foreach (string dir in Directory.GetDirectories(Path.Combine(DataDir, "assetbundles")).OrderBy(d => d))
			{
				byte[] data = Bundle(Path.GetFileName(dir));
				bundles.Add(new JObject { ["name"] = Path.GetFileName(dir), ["size"] = data.Length,
					["hash"] = Convert.ToHexString(SHA1.HashData(data)).ToLowerInvariant() });
			}
			return new JObject { ["bundles"] = bundles };
		}

		byte[] Bundle(string name)
		{
			string dir = Path.Combine(DataDir, "assetbundles", name);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			using (var ms = new MemoryStream())
			{
				using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
				{
					foreach (string file in Directory.GetFiles(dir).OrderBy(f => f))
					{
						var entry = zip.CreateEntry(Path.GetFileName(file));
						entry.LastWriteTime = new DateTimeOffset(2019, 3, 29, 0, 0, 0, TimeSpan.Zero);
						using (var s = entry.Open())
						{
							byte[] bytes = File.ReadAllBytes(file);
							s.Write(bytes, 0, bytes.Length);
						}
					}
				}
				return ms.ToArray();
			}
		}
	}
}
