// Stands in for Unity's UnityWebRequest: real HTTP through HttpClient on a background task (local paths are read as files); coroutines wait on isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };

		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		CancellationTokenSource cancel;
		Task task;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public string url { get; set; }
		public string method { get; set; }
		public int timeout { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get { return responseCode >= 400; } }
		public bool isDone { get { return task != null && task.IsCompleted; } }

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
		}

		// Unity sends postData URL-encoded as a form; callers that post raw bytes replace the upload handler.
		public static UnityWebRequest Post(string uri, string postData)
		{
			var request = new UnityWebRequest(uri, "POST") { downloadHandler = new DownloadHandlerBuffer() };
			request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? "")));
			request.uploadHandler.contentType = "application/x-www-form-urlencoded";
			return request;
		}

		public void SetRequestHeader(string name, string value)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("Cannot set a request header with a null or empty name");
			}
			if (value == null)
			{
				throw new ArgumentException("Cannot set a request header with a null value");
			}
			requestHeaders[name] = value;
		}

		public string GetResponseHeader(string name)
		{
			string value;
			return responseHeaders.TryGetValue(name, out value) ? value : null;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (task == null)
			{
				cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
				task = Task.Run(() => Run(cancel.Token));
			}
			return new UnityWebRequestAsyncOperation(this);
		}

		public AsyncOperation Send()
		{
			return SendWebRequest();
		}

		async Task Run(CancellationToken token)
		{
			try
			{
				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsFile)
				{
					string path = uri != null && uri.IsFile ? uri.LocalPath : url;
					if (!File.Exists(path))
					{
						Fail("Cannot connect to destination host");
						return;
					}
					responseCode = 200;
					Deliver(File.ReadAllBytes(path));
					return;
				}
				using (var message = new HttpRequestMessage(new HttpMethod(method), uri))
				{
					if (uploadHandler != null)
					{
						message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
					}
					foreach (var header in requestHeaders)
					{
						if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
						{
							if (message.Content != null)
							{
								message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
							}
						}
						else
						{
							message.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}
					// An upload handler with no content type sends no Content-Type header here,
					// whereas Unity sends application/octet-stream.
					if (message.Content != null && message.Content.Headers.ContentType == null && uploadHandler.contentType != null)
					{
						message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
					}
					using (var response = await client.SendAsync(message, token).ConfigureAwait(false))
					{
						foreach (var header in response.Headers)
						{
							responseHeaders[header.Key] = string.Join(", ", header.Value);
						}
						foreach (var header in response.Content.Headers)
						{
							responseHeaders[header.Key] = string.Join(", ", header.Value);
						}
						byte[] body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
						responseCode = (long)response.StatusCode;
						if (isHttpError)
						{
							error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
						}
						Deliver(body);
					}
				}
			}
			catch (OperationCanceledException)
			{
				Fail(cancel.IsCancellationRequested ? "Request timeout" : "Request aborted");
			}
			catch (Exception e)
			{
				Fail(e.GetBaseException().Message);
			}
		}

		void Deliver(byte[] body)
		{
			if (downloadHandler != null)
			{
				downloadHandler.Receive(body);
			}
		}

		void Fail(string message)
		{
			responseCode = 0;
			isNetworkError = true;
			error = message;
		}

		public void Dispose()
		{
			// Unity's Dispose also frees the request, so it cannot be used afterwards; here it
			// only cancels a request still running, which then ends as "Request aborted", and
			// every property stays readable.
			if (cancel != null && task != null && !task.IsCompleted)
			{
				cancel.Cancel();
			}
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequestAsyncOperation(UnityWebRequest request)
		{
			webRequest = request;
		}

		public UnityWebRequest webRequest { get; private set; }
		public override bool isDone { get { return webRequest.isDone; } }
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri)
		{
			return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
		}
	}
}
