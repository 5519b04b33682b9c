/*
 * Posts one disabled-synchronization notification to the monitoring endpoint as gzip-compressed
 * JSON. The body is serialized into a memory stream, rewound, and sent through the named client
 * registered by DisabledSynchronizationRemoteReporterHttpClient. The relative path therefore
 * resolves against that client's base address. A non-success status code reaches the caller as an
 * exception.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.Infrastructure.Net.Http;
using Newtonsoft.Json;
using System.IO.Compression;

namespace TaskManager.Infrastructure.Synchronization.DisabledNotifications
{
    public class RemoteDisabledSynchronizationNotificationReporter : IReportDisabledSynchronizationNotification
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public RemoteDisabledSynchronizationNotificationReporter(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task Report(string clientVersion, string clientPlatform, UserProfile profile, DisabledSynchronizationNotification notification)
        {
            // This stream is not disposed here: the StreamContent below takes it over and disposes
            // it along with itself.
            var requestStream = new MemoryStream();

            using (var request = new HttpRequestMessage(HttpMethod.Post, "monitoring/clients-synchronization/incidents"))
            {
                request.SetUserProfile(profile);

                // TypeNameHandling.None keeps type metadata out of the JSON.
                var jsonSerializer = JsonSerializer.CreateDefault(new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.None,
                });

                // leaveOpen keeps the memory stream usable after the gzip stream closes. Closing
                // the gzip stream at the end of this block writes its final block, which flushing
                // alone does not.
                using (var gzipStream = new GZipStream(requestStream, CompressionMode.Compress, leaveOpen: true))
                using (var streamWriter = new StreamWriter(gzipStream))
                {
                    jsonSerializer.Serialize(
                        streamWriter,
                        new 
                        {
                            Id = notification.IncidentId,
                            Type = "SynchronizationDisabledByCircuitBreaker",
                            CreatedAt = notification.CreatedAt,
                            Data = notification.Data,
                            ClientVersion = clientVersion,
                            ClientPlatform = clientPlatform
                        });

                    await streamWriter.FlushAsync();
                    await gzipStream.FlushAsync();
                }

                // After writing, the stream sits at its end; without rewinding, the request would
                // send an empty body.
                requestStream.Position = 0;

                using (var batchContent = new StreamContent(requestStream))
                {
                    batchContent.Headers.ContentType = new MediaTypeHeaderValue("text/json+gzip");
                    
                    request.Content = batchContent;

                    using (var client = CreateHttpClient())
                    using (var response = await client.SendAsync(request))
                    {
                        // Throws HttpRequestException for any status outside 200 to 299.
                        response.EnsureSuccessStatusCode();
                    }
                }
            }
        }
        
        private HttpClient CreateHttpClient()
        {
            return _httpClientFactory.CreateClient(DisabledSynchronizationRemoteReporterHttpClient.NAME);
        }
    }
}
