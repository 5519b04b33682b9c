/*
 * Sends a batch of command event streams to a remote server as one PUT to "streams", writing the
 * JSON body while HttpClient sends the request. Push adds the correlation token, the scope user
 * profile and the current activity root id to the request. It attaches a StreamsBatchContent and
 * turns a 409 into EventsStreamsVersionChanged and a 412 into UnsupportedApiVersion.
 * StreamsBatchContent serializes each stream's header and its events into a JSON array, gzipping
 * unless a debugger is attached. It flushes after every object, so bytes reach the transport as
 * they are produced and the length is never known in advance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using TaskManager.Application;
using TaskManager.Common.ApiVersioning;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.Extensions.Http;
using TaskManager.Infrastructure.Events;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.Remoting
{
    public class RemoteBatchEventStream : IRemoteBatchEventStream
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly UserProfile _scopeUser;
        private readonly EventsTypesRegistry _eventsTypesRegistry;

        public RemoteBatchEventStream(IHttpClientFactory httpClientFactory, UserProfile scopeUser, EventsTypesRegistry eventsTypesRegistry)
        {
            _httpClientFactory = httpClientFactory;
            _scopeUser = scopeUser;
            _eventsTypesRegistry = eventsTypesRegistry;
        }

        public async Task Push(IEnumerable<CommandEventsStream> data, IStateChangeCorrelationToken stateChangeCorrelationToken, CancellationToken cancellationToken)
        {
            // With no current Activity the activityId query parameter is sent with an empty value.
            var activityId = Activity.Current != null ? Activity.Current.RootId : "";
            using (var request = new HttpRequestMessage(HttpMethod.Put, $"streams?activityId={HttpUtility.UrlEncode(activityId)}"))
            {
                request.UseCorrelationToken(stateChangeCorrelationToken.ToString());
                request.SetUserProfile(_scopeUser);

                // The same flag picks the Content-Type in StreamsBatchContent, so a debugging
                // session sends readable, uncompressed JSON.
                var compressRequestBody = !Debugger.IsAttached;
                using (var batchContent = new StreamsBatchContent(data, _eventsTypesRegistry, compressRequestBody))
                {
                    request.Content = batchContent;
                    using (var client = CreateRemoteEventsHttpClient())
                    using (var response = await client.SendAsync(request, cancellationToken))
                    {
                        // A 409 body, when present, is read as a JSON array of
                        // StreamVersionChangedError; an empty or whitespace body still throws,
                        // carrying an empty error list.
                        if (response.StatusCode == HttpStatusCode.Conflict)
                        {
                            IEnumerable<StreamVersionChangedError> errors = Enumerable.Empty<StreamVersionChangedError>();
                            var errorsString = await response.Content.ReadAsStringAsync(cancellationToken);
                            if (!string.IsNullOrWhiteSpace(errorsString))
                            {
                                errors = JsonConvert.DeserializeObject<StreamVersionChangedError[]>(errorsString);
                            }

                            throw new EventsStreamsVersionChanged(errors);
                        }
                        if (response.StatusCode == HttpStatusCode.PreconditionFailed)
                        {
                            throw new UnsupportedApiVersion();
                        }

                        // Every other non-success status ends here with the HttpRequestException
                        // thrown by EnsureSuccessStatusCode.
                        response.EnsureSuccessStatusCode();
                        return;
                    }
                }
            }
        }

        private HttpClient CreateRemoteEventsHttpClient()
        {
            // The request URIs are relative, so this named client's registration has to supply the
            // base address.
            return _httpClientFactory.CreateClient("RemoteEventStreamsHttpClient");
        }

        /// <summary>
        /// Serializes the batch into the request stream at send time instead of building it in
        /// memory first; _data is enumerated only then.
        /// </summary>
        private class StreamsBatchContent : HttpContent
        {
            private readonly IEnumerable<CommandEventsStream> _data;
            private readonly EventsTypesRegistry _eventsTypesRegistry;
            private readonly bool _compressRequestBody;
            private GZipStream? _gzipStream;
            private StreamWriter? _streamWriter;
            /// <summary>
            /// The writers are kept in fields so Dispose can release them even when serialization
            /// stops partway.
            /// </summary>
            protected JsonWriter? _jsonWriter;

            public StreamsBatchContent(IEnumerable<CommandEventsStream> data, EventsTypesRegistry eventsTypesRegistry, bool compressRequestBody)
            {
                _data = data;
                _eventsTypesRegistry = eventsTypesRegistry;
                _compressRequestBody = compressRequestBody;
                Headers.ContentType = new MediaTypeHeaderValue(compressRequestBody ? "text/json+gzip" : "text/json");
            }

            /// <summary>
            /// The body has this shape:
            /// [{"StreamName":n,"Value":{"StreamId":..,"UnmutatedVersion":..,"MutatedVersion":..,"TypeDiscriminator":..,"Events":[{"Type":name,"Data":{...}}]}}].
            /// </summary>
            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context)
            {
                var serializer = JsonSerializer.CreateDefault(new EventsJsonSerializerSettings());
                var requestStream = stream;
                if (_compressRequestBody)
                {
                    // leaveOpen is true, so disposing the gzip stream at the end writes its
                    // trailer without closing the transport stream.
                    _gzipStream = new GZipStream(requestStream, CompressionMode.Compress, true);
                    requestStream = _gzipStream;
                }
                _streamWriter = new StreamWriter(requestStream);
                _jsonWriter = new JsonTextWriter(_streamWriter);

                await _jsonWriter.WriteStartArrayAsync();
                foreach (var eventStream in _data)
                {
                    await _jsonWriter.WriteStartObjectAsync();
                    await _jsonWriter.WritePropertyNameAsync("StreamName");
                    await _jsonWriter.WriteValueAsync(eventStream.StreamName);
                    await _jsonWriter.WritePropertyNameAsync("Value");

                    await _jsonWriter.WriteStartObjectAsync();
                    
                    await _jsonWriter.WritePropertyNameAsync("StreamId");
                    await _jsonWriter.WriteValueAsync(eventStream.StreamId.Value);
                    await _jsonWriter.WritePropertyNameAsync("UnmutatedVersion");
                    await _jsonWriter.WriteValueAsync(eventStream.UnmutatedVersion);
                    await _jsonWriter.WritePropertyNameAsync("MutatedVersion");
                    await _jsonWriter.WriteValueAsync(eventStream.MutatedVersion);
                    await _jsonWriter.WritePropertyNameAsync("TypeDiscriminator");
                    await _jsonWriter.WriteValueAsync(eventStream.TypeDiscriminator);

                    await _jsonWriter.WritePropertyNameAsync("Events");
                    await _jsonWriter.WriteStartArrayAsync();

                    // Text sits in the StreamWriter buffer and compressed bytes sit in the gzip
                    // stream. Flushing both, in that order, pushes the stream header out before
                    // the events are written.
                    await _streamWriter.FlushAsync();
                    if (_gzipStream != null)
                    {
                        await _gzipStream.FlushAsync();
                    }
                    await requestStream.FlushAsync();
                    
                    foreach (var @event in eventStream.Events)
                    {
                        await _jsonWriter.WriteStartObjectAsync();

                        await _jsonWriter.WritePropertyNameAsync("Type");
                        // The event is labelled with its registry name rather than its CLR type
                        // name, and the reader side resolves it back through the same registry.
                        await _jsonWriter.WriteValueAsync(_eventsTypesRegistry.GetEventName(@event.GetType()));
                        
                        await _jsonWriter.WritePropertyNameAsync("Data");
                        // The payload is written as the value of "Data" using the events
                        // serializer settings, at the writer's current position.
                        serializer.Serialize(_jsonWriter, @event);
                        
                        await _jsonWriter.WriteEndObjectAsync();

                        // A flush after each event keeps memory use bounded by one event rather
                        // than by the whole stream.
                        await _streamWriter.FlushAsync();
                        if (_gzipStream != null)
                        {
                            await _gzipStream.FlushAsync();
                        }
                        await requestStream.FlushAsync();
                    }
                    await _jsonWriter.WriteEndArrayAsync();
                    await _jsonWriter.WriteEndObjectAsync();
                    // These three calls close, in order, the Events array, the Value object and
                    // the outer stream object.
                    await _jsonWriter.WriteEndObjectAsync();

                    await _streamWriter.FlushAsync();
                    if (_gzipStream != null)
                    {
                        await _gzipStream.FlushAsync();
                    }
                    await requestStream.FlushAsync();
                }

                await _jsonWriter.WriteEndArrayAsync();
                await _streamWriter.FlushAsync();
                if (_gzipStream != null)
                {
                    // Disposing writes the final block and trailer; leaveOpen keeps the transport open.
                    await _gzipStream.DisposeAsync();
                }
                // The transport stream is flushed last, after any gzip data has been finalized.
                await stream.FlushAsync();
            }

            protected override bool TryComputeLength(out long length)
            {
                // Returning false leaves the length unknown, so no Content-Length is sent and
                // HTTP/1.1 uses chunked transfer for the streamed body.
                length = 0;
                return false;
            }

            /// <summary>
            /// Each writer is disposed in its own try/catch, so a writer that fails on its final
            /// flush cannot stop the others or the base disposal.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (_jsonWriter != null)
                        try
                        { ((IDisposable)_jsonWriter).Dispose(); }
                        catch { }
                    if (_streamWriter != null)
                        try
                        { _streamWriter.Dispose(); }
                        catch { }
                    if (_gzipStream != null)
                        try
                        { _gzipStream.Dispose(); }
                        catch { }
                }
                base.Dispose(disposing);
            }
        }
    }
}
