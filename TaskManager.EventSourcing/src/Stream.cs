using TaskManager.Common;

namespace TaskManager.EventSourcing
{
    public struct StreamCommittedVersion
    {
        public IIdentityEntity StreamId { get; set; }
        public int CommittedVersion { get; set; }
    }

    public class StreamHead
    {
        public IIdentityEntity StreamKey { get; }

        public Type StreamType { get; }

        public int Version { get; }

        public StreamHead(IIdentityEntity id, Type streamType, int version)
        {
            StreamKey = id;
            Version = version;
            StreamType = streamType;
        }

        public override string ToString()
        {
            return $"{{StreamKey:{StreamKey?.ToString() ?? "<unknown>"}, Version: {Version} }}";
        }
    }
}
