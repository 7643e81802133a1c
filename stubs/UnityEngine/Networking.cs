// Stand-in for the engine's UnityWebRequest (UnityEngine.Networking), handing on to HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

		static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		readonly string url, method;
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();

		public UploadHandlerRaw uploadHandler;
		public DownloadHandlerBuffer downloadHandler;
		/// <summary>In seconds; 0 waits for ever.</summary>
		public int timeout;
		public Result result;
		public string error;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public void SetRequestHeader(string name, string value) => headers[name] = value;

		public AsyncOperation SendWebRequest() => new AsyncOperation { task = Send() };

		async Task Send()
		{
			// A body goes with any method, GET included.
			var message = new HttpRequestMessage(new HttpMethod(method), url);
			if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data);
			foreach (var header in headers)
				if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value)) message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
			using var cancel = new CancellationTokenSource();
			if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
			try
			{
				using var response = await client.SendAsync(message, cancel.Token);
				var body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
				if (downloadHandler != null) downloadHandler.data = body;
				var failed = (int)response.StatusCode >= 400;
				error = failed ? $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}" : null;
				result = failed ? Result.ProtocolError : Result.Success;
			}
			catch (Exception e)
			{
				error = e is OperationCanceledException ? "Request timeout" : e.Message;
				result = Result.ConnectionError;
			}
		}

		/// <summary>
		/// Empty in this stub; Unity's Dispose frees the request's native memory along with its
		/// upload and download handlers.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class UploadHandlerRaw
	{
		internal readonly byte[] data;
		public UploadHandlerRaw(byte[] data) => this.data = data;
	}

	public class DownloadHandlerBuffer
	{
		internal byte[] data = Array.Empty<byte>();
		public string text => Encoding.UTF8.GetString(data);
	}
}
