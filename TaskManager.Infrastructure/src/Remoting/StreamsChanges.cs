using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Remoting;

/// <summary>
/// Pairs a stream head with the version known locally and the version reported remotely.
/// </summary>
public class StreamHeadChange
{
    public StreamHeadChange(StreamHead streamHead, int localVersion, int remoteVersion)
    {
        StreamHead = streamHead;
        LocalVersion = localVersion;
        RemoteVersion = remoteVersion;
    }

    public StreamHead StreamHead { get; private set; }
    public int LocalVersion { get; private set; }
    public int RemoteVersion { get; private set; }
}

/// <summary>
/// Result of comparing streams, built only through the two factories. UpToDate leaves both
/// collections null, so callers check IsUpToDate before reading them. Changed always has IsUpToDate
/// false, even when both collections are empty.
/// </summary>
public class StreamsChanges
{
    private StreamsChanges(IReadOnlyCollection<StreamHeadChange>? changedStreamsHeads, IReadOnlyCollection<StreamHead>? removedStreams, bool isUpToDate)
    {
        ChangedStreamsHeads = changedStreamsHeads;
        RemovedStreams = removedStreams;
        IsUpToDate = isUpToDate;
    }

    public IReadOnlyCollection<StreamHeadChange>? ChangedStreamsHeads { get; private set; }

    public IReadOnlyCollection<StreamHead>? RemovedStreams { get; private set; }

    public bool IsUpToDate { get; }

    public static StreamsChanges UpToDate() =>
        new(null, null, true);

    public static StreamsChanges Changed(
        IReadOnlyCollection<StreamHeadChange> changedStreams,
        IReadOnlyCollection<StreamHead> removedStreams) =>
        new(changedStreams, removedStreams, false);
}
