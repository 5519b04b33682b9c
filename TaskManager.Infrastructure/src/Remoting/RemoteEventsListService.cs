/*
 * Fetches version ranges of events for a set of streams from a remote server and turns them into
 * typed events keyed by stream identity. GetEventsRanges first asks the server monitor whether the
 * remote is online and, if not, returns whatever the unavailable handler gives. Otherwise it
 * builds a JSON array of stream id and version ranges in a MemoryStream, gzipped unless a debugger
 * is attached. It POSTs that array to "events-list" with the transaction token and reads the reply
 * forward-only with a JsonTextReader. Event type names resolve through the types registry and
 * stream ids through the mapper found by stream name. Log holds cached Trace-level message
 * delegates used for timing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Extensions;
using TaskManager.Extensions.Http;
using TaskManager.Infrastructure.Events;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.Remoting
{
    public class RemoteEventsListService : IFetchRemoteEventsList
    {
        /// <summary>
        /// One serializer is built once for the class, and CreateEventsSerializer hands back that
        /// same instance on every call.
        /// </summary>
        private static readonly JsonSerializer EventsSerializer = JsonSerializer.CreateDefault(new EventsJsonSerializerSettings());
        private static readonly Func<JsonSerializer> CreateEventsSerializer = () => EventsSerializer;

        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IEventsStreamTransaction _transaction;
        private readonly IEventStreamMappersRegistry _mappers;
        private readonly IMonitorRemoteEventsServer _remoteEventsServerObserver;
        private readonly UserProfile _scopeUser;
        private readonly IHandleRemoteEventStreamServerUnavailable _remoteEventStreamServerUnavailableHandler;
        private readonly EventsTypesRegistry _eventsTypesRegistry;
        private readonly ILogger _logger;

        public RemoteEventsListService(IHttpClientFactory httpClientFactory, IEventsStreamTransaction transaction, IEventStreamMappersRegistry mappers, IMonitorRemoteEventsServer remoteEventsServerObserver,
            UserProfile scopeUser, ILoggerFactory loggerFactory, EventsTypesRegistry eventsTypesRegistry, IHandleRemoteEventStreamServerUnavailable remoteEventStreamServerUnavailableHandler)
        {
            _httpClientFactory = httpClientFactory;
            _transaction = transaction;
            _mappers = mappers;
            _remoteEventsServerObserver = remoteEventsServerObserver;
            _scopeUser = scopeUser;
            _remoteEventStreamServerUnavailableHandler = remoteEventStreamServerUnavailableHandler;
            _eventsTypesRegistry = eventsTypesRegistry;
            // The category is a fixed string, so these messages are filtered under that name
            // rather than under this class's type name.
            _logger = loggerFactory.CreateLogger("RemoteStreamsEventsService");
        }

        public async Task<IDictionary<IIdentityEntity, IEnumerable<IEvent>>> GetEventsRanges(IEnumerable<RequestedStreamEventsVersionRange> streamsEventsVersionRange, IStateChangeCorrelationToken stateChangeCorrelationToken, CancellationToken cancellationToken)
        {
            var onlineStopwatch = Stopwatch.StartNew();
            var isOnline = await _remoteEventsServerObserver.IsOnline();
            onlineStopwatch.Stop();
            // Any answer other than true skips the request entirely, and the handler's result is
            // returned to the caller as the event map.
            if (isOnline != true)
            {
                return _remoteEventStreamServerUnavailableHandler.Handle();
            }
            // The time of the online check is logged only when the server is reachable.
            Log.RemoteServerIsOnline(_logger, onlineStopwatch);
            
            var activityId = Activity.Current != null ? Activity.Current.RootId : "";
            var requestUri = $"events-list?transaction={_transaction.Token}&activityId={HttpUtility.UrlEncode(activityId)}";
            var jsonSerializer = CreateEventsSerializer();
            // Unlike the push path, the whole request body is built in memory before sending, so
            // StreamContent can read it from the start after Position is reset.
            Stream memoryStream = new MemoryStream();
            Stream requestStream = memoryStream;
            var compressRequestBody = !Debugger.IsAttached;

            using (var request = new HttpRequestMessage(HttpMethod.Post, requestUri))
            {
                request.UseCorrelationToken(stateChangeCorrelationToken.ToString());
                request.SetUserProfile(_scopeUser);
                using (var streamContent = new StreamContent(memoryStream))
                {
                    streamContent.Headers.ContentType = new MediaTypeHeaderValue(compressRequestBody ? "text/json+gzip" : "text/json");
                    // This asks for a gzip reply; GetResponseStreamAsync decompresses it based on
                    // the reply's Content-Encoding header.
                    request.Headers.Add("Accept-Encoding", "gzip");
                    request.Content = streamContent;
                    GZipStream? gzipStream = null;
                    StreamWriter? streamWriter = null;
                    try
                    {
                        if (compressRequestBody)
                        {
                            // leaveOpen is true, so disposing the gzip stream before sending keeps
                            // the MemoryStream readable.
                            gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, true);
                            requestStream = gzipStream;
                        }

                        streamWriter = new StreamWriter(requestStream);
                        // A null range list writes nothing, so the body is either zero bytes or an
                        // empty gzip stream, never "[]".
                        if (streamsEventsVersionRange != null)
                        {
                            using (var jsonWriter = new JsonTextWriter(streamWriter))
                            {
                                // CloseOutput false keeps the StreamWriter open when this
                                // JsonTextWriter is disposed at the end of the block, because it
                                // still has to be flushed and, when compressing, disposed in
                                // order.
                                jsonWriter.CloseOutput = false;
                                await jsonWriter.WriteStartArrayAsync(cancellationToken);

                                // Each range becomes one object, for example
                                // {"streamId":"...","fromVersion":3,"toVersion":7}.
                                foreach (var streamEventsRange in streamsEventsVersionRange)
                                {
                                    await jsonWriter.WriteStartObjectAsync(cancellationToken);

                                    await jsonWriter.WritePropertyNameAsync("streamId", cancellationToken);
                                    await jsonWriter.WriteValueAsync(streamEventsRange.StreamId.Value, cancellationToken);

                                    await jsonWriter.WritePropertyNameAsync("fromVersion", cancellationToken);
                                    await jsonWriter.WriteValueAsync(streamEventsRange.FromVersion, cancellationToken);

                                    await jsonWriter.WritePropertyNameAsync("toVersion", cancellationToken);
                                    await jsonWriter.WriteValueAsync(streamEventsRange.ToVersion, cancellationToken);

                                    await jsonWriter.WriteEndObjectAsync(cancellationToken);
                                }

                                await jsonWriter.WriteEndArrayAsync(cancellationToken);
                            }
                        }
                        await streamWriter.FlushAsync();
                        if (gzipStream != null)
                        {
                            // The writer and gzip stream are disposed before sending so the gzip
                            // trailer is written; leaveOpen keeps the memory stream open. Position
                            // is reset to 0 so StreamContent reads the body from the start.
                            await streamWriter.DisposeAsync();
                            await gzipStream.DisposeAsync();
                        }
                        memoryStream.Position = 0;


                        using (var client = CreateHttpClient())
                        using (var response = await client.SendAsync(request, cancellationToken))
                        {
                            // A non-success status throws here; the finally block below still
                            // releases the writers.
                            response.EnsureSuccessStatusCode();

                            var streamsEvents = new Dictionary<IIdentityEntity, IEnumerable<IEvent>>();
                            // The reply is read by position, not by property name. It is an array
                            // of objects, each holding a stream id, a stream name, one ignored
                            // value and then an events array or null. A server that reorders
                            // properties breaks this parsing.
                            using (var responseStream = await GetResponseStreamAsync(response))
                            using (var streamReader = new StreamReader(responseStream, Encoding.UTF8))
                            using (var reader = new JsonTextReader(streamReader))
                            {
                                var deserializationStopwatch = Stopwatch.StartNew();
                                await reader.ReadAsync(cancellationToken); // Start array
                                // The second read moves onto the first object's StartObject, or
                                // onto EndArray for an empty reply, which ends the loop below at
                                // once.
                                await reader.ReadAsync(cancellationToken);

                                // The loop runs while the current token is a stream object; the
                                // read in the condition lands on its first property name.
                                while (reader.TokenType == JsonToken.StartObject && await reader.ReadAsync(cancellationToken))
                                {
                                    // ReadAsStringAsync moves from a property name onto its value
                                    // and returns it; the ReadAsync that follows moves onto the
                                    // next property name.
                                    var streamIdString = await reader.ReadAsStringAsync(cancellationToken);
                                    await reader.ReadAsync(cancellationToken); // property name

                                    var streamName = await reader.ReadAsStringAsync(cancellationToken);
                                    await reader.ReadAsync(cancellationToken); // property name

                                    // The third property's value is read only to move past it.
                                    var _ = await reader.ReadAsStringAsync(cancellationToken);
                                    await reader.ReadAsync(cancellationToken); // property name

                                    // This moves from the events property name onto its value,
                                    // which must be null or an array.
                                    await reader.ReadAsync(cancellationToken);
                                    if (reader.TokenType == JsonToken.Null)
                                    {
                                        // For null events, these two reads move past the stream's
                                        // EndObject onto the next StartObject or the outer
                                        // EndArray.
                                        await reader.ReadAsync(cancellationToken);
                                        await reader.ReadAsync(cancellationToken);
                                    }
                                    else if (reader.TokenType != JsonToken.StartArray)
                                    {
                                        // Any other token fails the whole call; no partial result
                                        // is returned.
                                        throw new JsonException("Start array expected");
                                    }
                                    else
                                    {
                                        // This moves onto the first event's StartObject, or onto
                                        // EndArray for an empty events array.
                                        await reader.ReadAsync(cancellationToken);
                                        var events = new List<IEvent>();
                                        // Each event is read as an object holding a type name and
                                        // then a data object; the read in the condition lands on
                                        // the type property name.
                                        while (reader.TokenType == JsonToken.StartObject && await reader.ReadAsync(cancellationToken))
                                        {
                                            var eventTypeName = await reader.ReadAsStringAsync(cancellationToken);
                                            var eventType = _eventsTypesRegistry.GetEventType(eventTypeName);
                                            await reader.ReadAsync(cancellationToken); // property name

                                            // The reader is placed on the data StartObject so
                                            // JObject.LoadAsync loads the whole payload;
                                            // afterwards the reader sits on the data's EndObject.
                                            await reader.ReadAsync(cancellationToken); // start_object
                                            try
                                            {
                                                // The payload is converted to the registered type
                                                // with the shared events serializer. Any failure is
                                                // rewrapped as a JsonException naming the event
                                                // type.
                                                var jEvent = await JObject.LoadAsync(reader, cancellationToken);
                                                events.Add((IEvent)jEvent.ToObject(eventType, jsonSerializer));
                                            }
                                            catch (Exception ex)
                                            {
                                                throw new JsonException($"Failed to deserialize event of type {eventTypeName}", ex);
                                            }
                                            // The next two reads move past the event's EndObject
                                            // onto the next event's StartObject or the EndArray of
                                            // the events.
                                            await reader.ReadAsync(cancellationToken); // end_object
                                            await reader.ReadAsync(cancellationToken);
                                        }

                                        // Streams whose events came back null or empty are left
                                        // out of the result. Because Dictionary.Add is used, a
                                        // stream id repeated in the reply throws
                                        // ArgumentException.
                                        if (events.Any())
                                        {
                                            var id = _mappers.GetByName(streamName).CreateStreamId(streamIdString);
                                            streamsEvents.Add(id, events);
                                        }

                                        // These two reads move past the events EndArray and the
                                        // stream's EndObject onto the next stream's StartObject or
                                        // the outer EndArray.
                                        await reader.ReadAsync(cancellationToken);
                                        await reader.ReadAsync(cancellationToken);
                                    }
                                }

                                Log.EventsDeserialized(_logger, deserializationStopwatch);
                            }
                            return streamsEvents;
                        }
                    }
                    finally
                    {
                        // This runs on every exit path. When compressing, both writers were
                        // already disposed before sending.
                        if (streamWriter != null)
                        {
                            await streamWriter.DisposeAsync();
                        }
                        if (gzipStream != null)
                        {
                            await gzipStream.DisposeAsync();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The stream is wrapped for decompression only when the first Content-Encoding value
        /// contains "gzip"; otherwise the raw content stream is returned.
        /// </summary>
        private static async Task<Stream> GetResponseStreamAsync(HttpResponseMessage response)
        {

            if (response.Content.Headers.ContentEncoding?.FirstOrDefault()?.Contains("gzip") == true)
            {
                return new GZipStream(await response.Content.ReadAsStreamAsync(), CompressionMode.Decompress);
            }
            return await response.Content.ReadAsStreamAsync();
        }
        private HttpClient CreateHttpClient()
        {
            // Client creation is timed so its cost shows up in Trace logs next to the online-check
            // and deserialization timings.
            var httpCientCreationStopwatch = Stopwatch.StartNew();
            var httpClient = _httpClientFactory.CreateClient("RemoteEventStreamsHttpClient");
            httpCientCreationStopwatch.Stop();

            Log.HttpClientCreated(_logger, httpCientCreationStopwatch);

            return httpClient;
        }

        /// <summary>
        /// Each message pairs a Trace level with a LoggerMessage.Define delegate built once, and
        /// every message uses event id 0 with the method name. The IsEnabled check skips formatting
        /// the message when Trace is off.
        /// </summary>
        private static class Log
        {
            private static readonly LogLevel _remoteServerIsOnlineLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, TimeSpan, Exception> RemoteServerIsOnlineMessage =
                LoggerMessage.Define<TimeSpan>(_remoteServerIsOnlineLoggingLevel, new EventId(0, nameof(RemoteServerIsOnline)), "Remote server is online, check took: {onlineCheckTime}");
            /// <summary>
            /// The stopwatch is read as it is at the time of the call; the online check stops its
            /// stopwatch first, so the logged time covers only the check.
            /// </summary>
            public static void RemoteServerIsOnline(ILogger logger, Stopwatch onlineStopwatch)
            {
                if (logger.IsEnabled(_remoteServerIsOnlineLoggingLevel))
                {
                    RemoteServerIsOnlineMessage(logger, onlineStopwatch.Elapsed, null);
                }
            }

            private static readonly LogLevel _httpClientCreatedLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, TimeSpan, Exception> HttpClientCreatedMessage =
                LoggerMessage.Define<TimeSpan>(_httpClientCreatedLoggingLevel, new EventId(0, nameof(HttpClientCreated)), "Http client created, creation took: {clientCreationTime}");
            public static void HttpClientCreated(ILogger logger, Stopwatch httpClientCreationStopwatch)
            {
                if (logger.IsEnabled(_httpClientCreatedLoggingLevel))
                {
                    HttpClientCreatedMessage(logger, httpClientCreationStopwatch.Elapsed, null);
                }
            }
            private static readonly LogLevel _gotResponseLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, TimeSpan, Exception> GotResponseMessage =
                LoggerMessage.Define<TimeSpan>(_gotResponseLoggingLevel, new EventId(0, nameof(GotResponse)), "Got http response, response took: {responseTime}");
            /// <summary>
            /// This writes the given stopwatch's elapsed time at the time of the call; a running
            /// stopwatch gives the time so far.
            /// </summary>
            public static void GotResponse(ILogger logger, Stopwatch requestStopwatch)
            {
                if (logger.IsEnabled(_gotResponseLoggingLevel))
                {
                    GotResponseMessage(logger, requestStopwatch.Elapsed, null);
                }
            }

            private static readonly LogLevel _gotResponseStreamLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, TimeSpan, Exception> GotResponseStreamMessage =
                LoggerMessage.Define<TimeSpan>(_gotResponseStreamLoggingLevel, new EventId(0, nameof(GotResponseStream)), "Got response stream, getting stream took: {streamReadTime}");
            public static void GotResponseStream(ILogger logger, Stopwatch responseStreamStopwatch)
            {
                if (logger.IsEnabled(_gotResponseStreamLoggingLevel))
                {
                    GotResponseStreamMessage(logger, responseStreamStopwatch.Elapsed, null);
                }
            }

            private static readonly LogLevel _eventsDeserializedLoggingLevel = LogLevel.Trace;
            private static readonly Action<ILogger, TimeSpan, Exception> EventsDeserializedMessage =
                LoggerMessage.Define<TimeSpan>(_eventsDeserializedLoggingLevel, new EventId(0, nameof(EventsDeserialized)), "Events deserialized, deserialization took: {deserializationTime}");
            /// <summary>
            /// The deserialization stopwatch is not stopped before this call, so the logged time
            /// runs up to the moment of logging.
            /// </summary>
            public static void EventsDeserialized(ILogger logger, Stopwatch deserializationStopwatch)
            {
                if (logger.IsEnabled(_eventsDeserializedLoggingLevel))
                {
                    EventsDeserializedMessage(logger, deserializationStopwatch.Elapsed, null);
                }
            }
        }
    }
}
