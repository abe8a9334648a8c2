// Stand-in for the game's content servers: a small static HTTP server on 127.0.0.1 that serves the
// files under its content folder (the JSON that DatabaseManager reads and the files StorageManager downloads).
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace GameServer
{
	public class ContentServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly string _root;

		public string Url { get; private set; }

		public ContentServer(string root, int port)
		{
			_root = Path.GetFullPath(root);
			Url = "http://127.0.0.1:" + port;
			_listener.Prefixes.Add(Url + "/");
			_listener.Start();
			Task.Run(Serve);
		}

		/// <summary>The content folder that ships beside the stubs assembly.</summary>
		public static string DefaultRoot
		{
			get { return Path.Combine(AppContext.BaseDirectory, "GameServer", "content"); }
		}

		private async Task Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}

				var path = Path.GetFullPath(Path.Combine(_root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
				var response = context.Response;
				if (path.StartsWith(_root) && File.Exists(path))
				{
					var bytes = File.ReadAllBytes(path);
					response.ContentLength64 = bytes.Length;
					await response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
				}
				else
				{
					response.StatusCode = 404;
				}
				response.Close();
			}
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
