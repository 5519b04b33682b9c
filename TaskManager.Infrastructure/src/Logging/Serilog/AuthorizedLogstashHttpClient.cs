/*
 * Serilog HTTP sink client that posts log batches through an HttpClient subclass whose SendAsync
 * rewrites each request. When the request has no Authorization header, it adds a Basic one built
 * from a fixed credential string. It then replaces any body with a gzip-compressed copy labelled
 * as UTF-8 JSON.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog.Sinks.Http;

namespace TaskManager.Infrastructure.Logging.Serilog;

public class AuthorizedLogstashHttpClient : IHttpClient
{
	class InnerHttpClient : HttpClient
	{
		public override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			// compress the request content

			if (request.Headers.Authorization == null)
			{
				request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("<logstash-user>:<logstash-password>")));
			}

			if (request.Content == null)
			{
				// A request without a body is sent with only the header change.
				return await base.SendAsync(request, cancellationToken);
			}

			await using MemoryStream output = new MemoryStream();

			// leaveOpen is true, so disposing the gzip stream finishes the compressed data without
			// closing the MemoryStream that the new content reads from.
			await using GZipStream gzip = new GZipStream(output, CompressionMode.Compress, true);

			await (await request.Content.ReadAsStreamAsync()).CopyToAsync(gzip);

			// The gzip stream is closed so the compressed bytes and trailer are in the buffer before its length
			// is read.
			await gzip.DisposeAsync();

			// Rewinds the buffer so StreamContent sends it from the first compressed byte.
			output.Position = 0;

			StreamContent content = new StreamContent(output);
			content.Headers.ContentLength = output.Length; // must be set after compression

			content.Headers.ContentEncoding.Add("gzip");

			content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
			content.Headers.ContentType.CharSet = "utf-8";

			request.Content = content;

			return await base.SendAsync(request, cancellationToken);
		}
	}

	private readonly InnerHttpClient _innerClient;

	public AuthorizedLogstashHttpClient()
	{
		_innerClient = new InnerHttpClient();
	}

	public void Dispose()
	{
		_innerClient?.Dispose();
	}

	public Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content)
	{
		return _innerClient.PostAsync(requestUri, content);
	}
}
