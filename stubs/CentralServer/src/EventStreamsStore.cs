// Stand-in for the central server: each user's event streams, kept in memory and appended to a
// file per user (read back on first use after a restart). Pushed events keep the versions their
// event ids carry; fetches return them by version range, and the heads are grouped in
// partitions stamped the way the local API stamps its own.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CentralServer;

public record StoredEvent(int Version, string Type, string Data);

public class StoredStream
{
    public required string Name { get; init; }
    public required string Id { get; init; }
    public required string TypeDiscriminator { get; set; }
    public int Version { get; set; }
    public List<StoredEvent> Events { get; } = new();
}

public record PushedEvent(string Type, string Data);

public record PushedStream(string Name, string Id, string TypeDiscriminator, int UnmutatedVersion, int MutatedVersion,
    IReadOnlyList<PushedEvent> Events);

public record VersionConflict(string StreamId, int? ExpectedUnmutatedVersion, int ProvidedUnmutatedVersion);

public record StreamHeadsPartition(int PartitionId, string Status, IReadOnlyList<StreamHeadEntry> StreamsHeads);

public record StreamHeadEntry(string Id, string TypeDescriptor, int Version);

public class EventStreamsStore(FilesStore files)
{
    private readonly Dictionary<string, Dictionary<string, StoredStream>> _streamsByUser = new();

    private Dictionary<string, StoredStream> StreamsOf(string userId)
    {
        if (_streamsByUser.TryGetValue(userId, out var streams))
            return streams;
        _streamsByUser[userId] = streams = new Dictionary<string, StoredStream>();
        if (files.Exists("streams", userId))
        {
            foreach (var line in File.ReadLines(files.PathOf("streams", userId)))
                Append(streams, JsonSerializer.Deserialize<PushedStream>(line)!);
        }
        return streams;
    }

    private static void Append(Dictionary<string, StoredStream> streams, PushedStream pushed)
    {
        if (!streams.TryGetValue(pushed.Id, out var stream))
            streams[pushed.Id] = stream = new StoredStream { Name = pushed.Name, Id = pushed.Id, TypeDiscriminator = pushed.TypeDiscriminator };
        stream.TypeDiscriminator = pushed.TypeDiscriminator;
        var version = pushed.UnmutatedVersion;
        foreach (var e in pushed.Events)
        {
            // An event id is its version times 2^32 plus its place within that version, so the
            // events of one version share it.
            using var data = JsonDocument.Parse(e.Data);
            version = data.RootElement.TryGetProperty("EventId", out var id) && id.GetInt64() > 0 ? (int)(id.GetInt64() >> 32) : version + 1;
            stream.Events.Add(new StoredEvent(version, e.Type, e.Data));
        }
        stream.Version = Math.Max(version, pushed.MutatedVersion);
    }

    /// <summary>
    /// Appends the batch when every stream is still at the version the client started from;
    /// otherwise stores nothing and returns the conflicts.
    /// </summary>
    public IReadOnlyList<VersionConflict> Push(string userId, IReadOnlyList<PushedStream> batch)
    {
        lock (_streamsByUser)
        {
            var streams = StreamsOf(userId);
            // A batch holds one entry a command, so a stream changed by several commands comes in
            // entries that each start where the one before it ended.
            var heads = new Dictionary<string, int>();
            var conflicts = new List<VersionConflict>();
            foreach (var pushed in batch)
            {
                var head = heads.TryGetValue(pushed.Id, out var moved) ? moved : streams.GetValueOrDefault(pushed.Id)?.Version ?? 0;
                if (head != pushed.UnmutatedVersion)
                    conflicts.Add(new VersionConflict(pushed.Id, head, pushed.UnmutatedVersion));
                heads[pushed.Id] = Math.Max(head, pushed.MutatedVersion);
            }
            if (conflicts.Count > 0)
                return conflicts;

            foreach (var pushed in batch)
                Append(streams, pushed);
            Directory.CreateDirectory(Path.GetDirectoryName(files.PathOf("streams", userId))!);
            File.AppendAllLines(files.PathOf("streams", userId), batch.Select(pushed => JsonSerializer.Serialize(pushed)));
            return conflicts;
        }
    }

    /// <summary>
    /// The ids of all the user's streams.
    /// </summary>
    public IReadOnlyList<string> StreamIds(string userId)
    {
        lock (_streamsByUser)
            return StreamsOf(userId).Keys.ToList();
    }

    /// <summary>
    /// The events of one stream from fromVersion to toVersion, both included; null when the user
    /// has no such stream.
    /// </summary>
    public (StoredStream Stream, List<StoredEvent> Events)? Range(string userId, string streamId, int fromVersion, int toVersion)
    {
        lock (_streamsByUser)
        {
            if (!StreamsOf(userId).TryGetValue(streamId, out var stream))
                return null;
            return (stream, stream.Events.Where(e => e.Version >= fromVersion && e.Version <= toVersion).ToList());
        }
    }

    /// <summary>
    /// For each asked stream name: the user's streams ordered by id, cut in partitions numbered as
    /// the local API numbers them (row number / size + 1). A partition whose stamp equals the one
    /// the client sent is NotModified; the others are Changed and carry their heads.
    /// </summary>
    public Dictionary<string, Dictionary<int, StreamHeadsPartition>> Heads(string userId, int partitionSize, IReadOnlyDictionary<string, string[]> clientStamps)
    {
        lock (_streamsByUser)
        {
            var streams = StreamsOf(userId).Values;
            var result = new Dictionary<string, Dictionary<int, StreamHeadsPartition>>();
            foreach (var (streamName, stamps) in clientStamps)
            {
                var partitions = streams
                    .Where(s => s.Name == streamName && s.Version > 0)
                    .OrderBy(s => s.Id, StringComparer.Ordinal)
                    .Select((s, index) => (Stream: s, PartitionId: (index + 1) / Math.Max(partitionSize, 1) + 1))
                    .GroupBy(x => x.PartitionId, x => x.Stream);

                var statuses = new Dictionary<int, StreamHeadsPartition>();
                foreach (var partition in partitions)
                {
                    var clientStamp = partition.Key - 1 < stamps.Length ? stamps[partition.Key - 1] : null;
                    statuses[partition.Key] = clientStamp == Stamp(partition)
                        ? new StreamHeadsPartition(partition.Key, "NotModified", [])
                        : new StreamHeadsPartition(partition.Key, "Changed",
                            partition.Select(s => new StreamHeadEntry(s.Id, s.TypeDiscriminator, s.Version)).ToList());
                }
                result[streamName] = statuses;
            }
            return result;
        }
    }

    private static string Stamp(IEnumerable<StoredStream> partition)
    {
        var text = new StringBuilder();
        foreach (var stream in partition)
            text.Append(stream.Id).Append(stream.Version);
        return Convert.ToHexString(MD5.HashData(Encoding.Unicode.GetBytes(text.ToString()))).ToLowerInvariant();
    }
}
