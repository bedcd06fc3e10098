// Stand-in for the Unity engine: WWWForm, WWW and UnityWebRequest doing real HTTP with HttpClient, synchronously inside the call that starts the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public WWWForm() { }
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	internal static class Http
	{
		/// <summary>
		/// Every request here gives up after 10 seconds, whereas UnityWebRequest has no timeout
		/// unless one is set.
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		// returns the status code (0 on a transport failure), fills body and error
		internal static long Send(string url, WWWForm form, out string body, out string error)
		{
			body = ""; error = null;
			try
			{
				var req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (form != null) req.Content = new FormUrlEncodedContent(form.fields);
				using (var resp = client.Send(req))
				using (var rd = new StreamReader(resp.Content.ReadAsStream()))
				{
					body = rd.ReadToEnd();
					int code = (int)resp.StatusCode;
					if (code < 200 || code > 299) error = "HTTP/1.1 " + code + " " + resp.ReasonPhrase;
					return code;
				}
			}
			catch (TaskCanceledException) { error = "Request timeout"; }
			catch (Exception) { error = "Cannot connect to destination host"; }
			return 0;
		}
	}

	public class WWW : IDisposable
	{
		public string text { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }
		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			string body, err;
			Http.Send(url, form, out body, out err);
			text = body; error = err; isDone = true;
		}
		public void Dispose() { }
	}
}

namespace UnityEngine.Networking
{

	public class DownloadHandler
	{
		public string text { get; internal set; } = "";
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}

	public class UnityWebRequest : IDisposable
	{
		readonly WWWForm form;
		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
		public string error { get; private set; }
		/// <summary>
		/// These two are stored but never read by SendWebRequest, whereas in Unity they change how
		/// the request body is sent.
		/// </summary>
		public bool chunkedTransfer { get; set; }
		public bool useHttpContinue { get; set; } = true;

		UnityWebRequest(string url, string method, WWWForm form) { this.url = url; this.method = method; this.form = form; }
		public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, "POST", formData ?? new WWWForm()); }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			string body, err;
			Http.Send(url, method == "POST" ? form ?? new WWWForm() : null, out body, out err);
			if (downloadHandler != null) downloadHandler.text = body;
			error = err;
			return new UnityWebRequestAsyncOperation();
		}
		public void Dispose() { }
	}
}
