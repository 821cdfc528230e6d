// Stand-in for Unity's WWW download, Caching and AssetBundle: HTTP through HttpClient, a cache index on disk.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<byte[]> m_task;
		readonly string m_url;

		public WWW(string url)
		{
			m_url = url;
			m_task = Fetch(url);
		}

		static async Task<byte[]> Fetch(string url)
		{
			using (var response = await s_client.GetAsync(url).ConfigureAwait(false))
			{
				response.EnsureSuccessStatusCode();
				return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
			}
		}

		public string url { get { return m_url; } }
		public bool isDone { get { return m_task.IsCompleted; } }
		public override bool keepWaiting { get { return !isDone; } }
		/// <summary>
		/// Only 0 or 1 here; Unity reports the download's progress between them.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error
		{
			get
			{
				if (!m_task.IsCompleted || m_task.Status == TaskStatus.RanToCompletion) return null;
				var e = m_task.Exception?.GetBaseException();
				return e != null ? e.Message : "download failed";
			}
		}
		public byte[] bytes { get { return m_task.Status == TaskStatus.RanToCompletion ? m_task.Result : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public AssetBundle assetBundle { get { return m_task.Status == TaskStatus.RanToCompletion ? new AssetBundle { name = m_url } : null; } }

		public static WWW LoadFromCacheOrDownload(string url, Hash128 version, uint crc)
		{
			// This always downloads and ignores crc; Unity reads a cached version from disk and
			// checks a nonzero crc.
			var www = new WWW(url);
			www.m_task.ContinueWith(t => { if (t.Status == TaskStatus.RanToCompletion) Caching.Store(url, version); }, TaskContinuationOptions.ExecuteSynchronously);
			return www;
		}

		public void Dispose() { }
	}

	public class AssetBundle : Object
	{
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	public static class Caching
	{
		static string IndexPath { get { return Path.Combine(EngineHost.DataPath, "cache-index.txt"); } }
		static readonly object s_lock = new object();

		public static bool ready { get { return true; } }

		public static bool IsVersionCached(string url, Hash128 version)
		{
			lock (s_lock) return File.Exists(IndexPath) && Array.IndexOf(File.ReadAllLines(IndexPath), version + " " + url) >= 0;
		}

		public static bool MarkAsUsed(string url, Hash128 version) { return IsVersionCached(url, version); }

		internal static void Store(string url, Hash128 version)
		{
			lock (s_lock)
			{
				if (IsVersionCached(url, version)) return;
				Directory.CreateDirectory(EngineHost.DataPath);
				File.AppendAllText(IndexPath, version + " " + url + Environment.NewLine);
			}
		}
	}
}
