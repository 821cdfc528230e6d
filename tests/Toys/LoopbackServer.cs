using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Tests.ToyJobs
{
	// A small HTTP server on 127.0.0.1 and a free port for the tests' patch and toy-database downloads.
	// Paths not served answer 404. A path can be held back until Release(path) (at most 10 s).
	// Dispose stops it.
	sealed class LoopbackServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly ConcurrentDictionary<string, byte[]> files = new ConcurrentDictionary<string, byte[]>();
		readonly ConcurrentDictionary<string, ManualResetEventSlim> held = new ConcurrentDictionary<string, ManualResetEventSlim>();
		readonly Task loop;
		public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
		public readonly string Url;

		public LoopbackServer()
		{
			// Port 0 lets the system pick a free port. The probe is stopped so the HttpListener
			// can bind that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			loop = Task.Run(Serve);
		}

		public void Serve(string path, string text) { files[path] = Encoding.UTF8.GetBytes(text); }
		public void Hold(string path) { held[path] = new ManualResetEventSlim(false); }
		public void Release(string path) { held[path].Set(); }
		public bool Asked(string path) { return Array.IndexOf(Requests.ToArray(), path) >= 0; }

		async Task Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				// Each request is answered on its own task, so a held path does not block the
				// others.
				_ = Task.Run(() => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath.TrimStart('/');
			// The path is recorded before any hold, so Asked is already true while the answer is
			// still held back.
			Requests.Enqueue(path);
			ManualResetEventSlim gate;
			if (held.TryGetValue(path, out gate)) gate.Wait(TimeSpan.FromSeconds(10));
			byte[] body;
			try
			{
				if (files.TryGetValue(path, out body))
				{
					context.Response.StatusCode = 200;
					context.Response.ContentLength64 = body.Length;
					context.Response.OutputStream.Write(body, 0, body.Length);
				}
				else
				{
					context.Response.StatusCode = 404;
				}
				context.Response.Close();
			}
			catch (Exception) { }
		}

		public void Dispose()
		{
			// Held answers are released first, so none waits out its 10 s after the listener
			// stops.
			foreach (var gate in held.Values) gate.Set();
			listener.Stop();
			listener.Close();
			loop.Wait(TimeSpan.FromSeconds(5));
		}
	}
}
