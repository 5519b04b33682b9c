/*
 * Asks the remote event streams server which local streams have changed and turns its answer into
 * a per-stream change report. GetStreamsChangeStatus serializes the stamps of each local stream's
 * heads partitions as JSON and posts them to streams/heads. The body is gzip-compressed unless a
 * debugger is attached, and the response, which may also be gzip-encoded, is read back. A 304
 * reply marks every local stream up to date. Otherwise each stream's partition statuses are merged
 * with its local heads in parallel, one stream per task, to list heads whose versions differ and
 * local heads the server no longer reports.
 */
using JetBrains.Annotations;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Web;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Extensions.Http;
using TaskManager.Infrastructure.Net.Http;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.RemoteStreams;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Formatting = Newtonsoft.Json.Formatting;
using HttpMethod = System.Net.Http.HttpMethod;

namespace TaskManager.Infrastructure.Remoting;

public class RemoteEventStreamsHeads : IFetchRemoteEventStreamsHeads
{
    /// <summary>
    /// One default serializer is shared by every call, for both the request body and the response;
    /// the delegate just hands it back.
    /// </summary>
    private static readonly JsonSerializer StreamHeadsSerializer = JsonSerializer.CreateDefault();
    private static readonly Func<JsonSerializer> CreateStreamHeadsSerializer = () => StreamHeadsSerializer;
    
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly UserProfile _scopeUser;

    public RemoteEventStreamsHeads(
        [NotNull] IHttpClientFactory httpClientFactory,
        UserProfile scopeUser)
    {
        _httpClientFactory = httpClientFactory;
        _scopeUser = scopeUser;
    }
    
    public async Task<IReadOnlyDictionary<string, StreamsChanges>> GetStreamsChangeStatus(LocalStreamsState localStreamsState, IStateChangeCorrelationToken stateChangeCorrelationToken, CancellationToken cancellationToken)
    {
        JsonSerializer serializer = CreateStreamHeadsSerializer();
        // The whole request body is buffered here before sending, so it has to be rewound before
        // the send.
        Stream memoryStream = new MemoryStream();
        // With a debugger attached the body is sent as plain text/json; otherwise it is
        // gzip-compressed and labelled text/json+gzip.
        bool shouldCompressPostData = !Debugger.IsAttached;
        // Each stream name maps to the stamps of its heads partitions in local order; the response
        // is keyed by the same stream names and by partition id.
        var postData = new PartitionedStreamsHeads
        {
            PartitionSize = localStreamsState.PartitionSize,
            StreamsPartitionsStamps = localStreamsState.ToDictionary(x => x.Key.StreamName,
                x => x.Value.HeadsPartitions.Select(hp => hp.PartitionStamp).ToArray())
        };
        
        // The root id of the current Activity, if there is one, goes into the query string; with
        // none the parameter is sent blank.
        var activityId = Activity.Current != null ? Activity.Current.RootId : "";
        using var request = new HttpRequestMessage(HttpMethod.Post,
            $"streams/heads?activityId={HttpUtility.UrlEncode(activityId)}");
        request.UseCorrelationToken(stateChangeCorrelationToken.ToString());
        request.SetUserProfile(_scopeUser);

        using var streamContent = new StreamContent(memoryStream);
        streamContent.Headers.ContentType = new MediaTypeHeaderValue(shouldCompressPostData
            ? "text/json+gzip"
            : "text/json");
        // Asks for a gzip response; GetResponseStreamAsync decompresses only when Content-Encoding
        // says so.
        request.Headers.Add("Accept-Encoding", "gzip");
        request.Content = streamContent;

        GZipStream? gzipStream = null;
        StreamWriter? streamWriter = null;

        try
        {
            Stream streamWriterUnderlyingStream = memoryStream;
            if (shouldCompressPostData)
            {
                // leaveOpen keeps memoryStream usable after the gzip stream is closed, so it can
                // still be rewound and sent.
                gzipStream = new GZipStream(memoryStream, CompressionMode.Compress, leaveOpen: true);
                streamWriterUnderlyingStream = gzipStream;
            }

            streamWriter = new StreamWriter(streamWriterUnderlyingStream);
            serializer.Serialize(streamWriter, postData);
            await streamWriter.FlushAsync();
            // Disposing the writer closes the gzip stream before rewinding, which writes the final
            // block and trailer into memoryStream before the send.
            if (gzipStream != null) { await streamWriter.DisposeAsync(); streamWriter = null; }

            // The writes left the position at the end of the body, and StreamContent reads from
            // the current position, so without the rewind the body would be empty.
            memoryStream.Position = 0;
            using HttpClient client = CreateHttpClient();
            using HttpResponseMessage response = await client.SendAsync(request, cancellationToken);
            // 304 Not Modified means nothing changed, so every local stream is reported up to date
            // without reading a body.
            if (response.StatusCode == System.Net.HttpStatusCode.NotModified)
            {
                return localStreamsState.ToDictionary(x => x.Key.StreamName, 
                    x => StreamsChanges.UpToDate());
            }

            // Any other non-success status throws HttpRequestException here.
            response.EnsureSuccessStatusCode();

            using Stream stream = await GetResponseStreamAsync(response);
            using var reader = new StreamReader(stream);
            using var jsonReader = new JsonTextReader(reader);

            // Response shape: stream name, then partition id, then that partition's status and the
            // server's heads as raw id, type discriminator and version.
            var remoteStreamHeadsStatuses = serializer
                .Deserialize<Dictionary<string, Dictionary<int, StreamHeadsPartitionChangeStatus>>>(jsonReader);

            // Filled from parallel tasks, hence the concurrent dictionary; each stream name is
            // added at most once.
            var result = new ConcurrentDictionary<string, StreamsChanges>();
            Parallel.ForEach(localStreamsState, localStreamStateKvp =>
            {
                // Per-stream working sets keyed by stream identity: local heads to compare, heads
                // reported by the server, and keys of heads in partitions the server marks
                // unchanged.
                var localStreamHeads = new Dictionary<IIdentityEntity, StreamHead>();
                var remoteStreamHeads = new Dictionary<IIdentityEntity, StreamHead>();
                var emptyStreams = new HashSet<string>();
                IMapEventStream mapStream = localStreamStateKvp.Key;
                LocalStreamState localStreamState = localStreamStateKvp.Value;

                // A stream the server does not mention gets no entry in the result at all.
                if (!remoteStreamHeadsStatuses!.TryGetValue(mapStream.StreamName,
                        out Dictionary<int, StreamHeadsPartitionChangeStatus>? partitionsStatuses))
                {
                    return;
                }

                // Records the partition ids that exist locally, so the later loop picks up only
                // the partitions that exist on the server alone.
                var processedRemotePartitionIndices = new HashSet<int>();
                foreach (StreamHeadsPartition headsPartition in localStreamState.HeadsPartitions)
                {
                    if (partitionsStatuses.TryGetValue(headsPartition.PartitionId, out var partitionStatus))
                    {
                        StreamHeadsChangeStatus headsChangeStatus = partitionStatus.Status;
                        switch (headsChangeStatus)
                        {
                            // For a changed partition, both sides' heads are collected for the
                            // per-head comparison below.
                            case StreamHeadsChangeStatus.Changed:
                            {
                                foreach (StreamHead streamHead in headsPartition.StreamHeads)
                                {
                                    localStreamHeads.Add(streamHead.StreamKey, streamHead);
                                }

                                foreach (StreamHeadAdapter streamHeadAdapter in partitionStatus.StreamsHeads)
                                {
                                    // The raw id and discriminator are mapped to the stream's own
                                    // id and type so that the keys match the local heads.
                                    IIdentityEntity streamId = mapStream.CreateStreamId(streamHeadAdapter.Id);
                                    string typeDescriptor = streamHeadAdapter.TypeDescriptor;
                                    Type streamType = mapStream.GetStreamTypeByDiscriminatorValue(typeDescriptor);
                        
                                    var remoteStreamHead = new StreamHead(streamId, streamType, streamHeadAdapter.Version);
                                    remoteStreamHeads.Add(remoteStreamHead.StreamKey, remoteStreamHead);
                                }

                                break;
                            }
                            // For an unchanged partition, the local heads stay out of the
                            // comparison and their keys are recorded so they are not reported as
                            // missing.
                            case StreamHeadsChangeStatus.NotModified:
                            {
                                foreach (StreamHead streamHead in headsPartition.StreamHeads)
                                {
                                    emptyStreams.Add(streamHead.StreamKey.Value);
                                }

                                break;
                            }
                        }
                    }
                    else
                    {
                        // For a partition the server did not return, its local heads are still
                        // compared; unless the server lists them elsewhere, they end up as
                        // missing.
                        foreach (StreamHead streamHead in headsPartition.StreamHeads)
                        {
                            localStreamHeads.Add(streamHead.StreamKey, streamHead);
                        }
                    }

                    processedRemotePartitionIndices.Add(headsPartition.PartitionId);
                }

                // Partitions that only the server has contribute heads unknown locally, which are
                // reported below as new from version 0.
                foreach (var kvp in partitionsStatuses)
                {
                    if (!processedRemotePartitionIndices.Contains(kvp.Key))
                    {
                        StreamHeadsPartitionChangeStatus partitionStatus = kvp.Value;
                        foreach (StreamHeadAdapter streamHeadAdapter in partitionStatus.StreamsHeads)
                        {
                            IIdentityEntity streamId = mapStream.CreateStreamId(streamHeadAdapter.Id);
                            Type streamType = mapStream.GetStreamTypeByDiscriminatorValue(streamHeadAdapter.TypeDescriptor);

                            var remoteStreamHead = new StreamHead(streamId, streamType, streamHeadAdapter.Version);
                            remoteStreamHeads.Add(remoteStreamHead.StreamKey, remoteStreamHead);
                        }
                    }
                }

                var updated = new List<StreamHeadChange>();
                var missing = new List<StreamHead>();
                // Example: local A v3 and B v5, remote A v4 and C v1. A gives a change from 3 to
                // 4, B is missing, and C gives a change from 0 to 1 in the next loop.
                foreach (KeyValuePair<IIdentityEntity, StreamHead> kvp in localStreamHeads)
                {
                    if (remoteStreamHeads.TryGetValue(kvp.Key, out StreamHead? remoteHead))
                    {
                        if (kvp.Value.Version != remoteHead.Version)
                        {
                            updated.Add(new StreamHeadChange(kvp.Value, kvp.Value.Version, remoteHead.Version));
                        }
                    }
                    else
                    {
                        // This test compares the key's string Value against the keys recorded for
                        // unchanged partitions.
                        if (!emptyStreams.Contains(kvp.Key.Value))
                        {
                            missing.Add(kvp.Value);
                        }
                    }
                }

                foreach (KeyValuePair<IIdentityEntity, StreamHead> kvp in remoteStreamHeads)
                {
                    if (!localStreamHeads.ContainsKey(kvp.Key))
                    {
                        updated.Add(new StreamHeadChange(kvp.Value, 0, kvp.Value.Version));
                    }
                }

                // A stream with no differences is reported up to date rather than as an empty
                // change.
                if (!updated.Any() && !missing.Any())
                {
                    result.TryAdd(mapStream.StreamName, StreamsChanges.UpToDate());
                }
                else
                {
                    result.TryAdd(mapStream.StreamName, StreamsChanges.Changed(
                        new ReadOnlyCollection<StreamHeadChange>(updated),
                        new ReadOnlyCollection<StreamHead>(missing)));
                }
            });

            return new ReadOnlyDictionary<string, StreamsChanges>(result);
        }
        finally
        {
            // Disposes whatever the try block left open, the writer before the gzip stream; the
            // writer is null here if it was already disposed before the send.
            if (streamWriter != null) await streamWriter.DisposeAsync();
            if (gzipStream != null) await gzipStream.DisposeAsync();
        }
    }

    /// <summary>
    /// Only the first Content-Encoding value is checked; if it contains gzip the body is wrapped in
    /// a decompressing stream, otherwise the raw stream is returned.
    /// </summary>
    private static async Task<Stream> GetResponseStreamAsync(HttpResponseMessage response)
    {
        bool isGZipCompressed = response.Content.Headers.ContentEncoding?.FirstOrDefault()?.Contains("gzip") ?? false;
        return isGZipCompressed
            ? new GZipStream(await response.Content.ReadAsStreamAsync(), CompressionMode.Decompress)
            : await response.Content.ReadAsStreamAsync();
    }

    private HttpClient CreateHttpClient()
    {
        return _httpClientFactory.CreateClient(RemoteEventStreamsHttpClient.NAME);
    }
    
    /// <summary>
    /// Deserialization target for one partition's entry in the response.
    /// </summary>
    private struct StreamHeadsPartitionChangeStatus
    {
        public int PartitionId { get; set; }
        public StreamHeadsChangeStatus Status { get; set; }
        public IReadOnlyCollection<StreamHeadAdapter> StreamsHeads { get; set; }
    }

    /// <summary>
    /// One remote stream head as sent by the server: raw id, type discriminator and version.
    /// </summary>
    private struct StreamHeadAdapter
    {
        public string Id { get; set; }
        public string TypeDescriptor { get; set; }
        public int Version { get; set; }
    }

    private enum StreamHeadsChangeStatus
    {
        Changed,
        NotModified
    }
}
