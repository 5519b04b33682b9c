/*
 * Exception reporting version mismatches on one or more streams: Errors keeps each stream's
 * expected and provided versions, and the message lists one line per error.
 */
namespace TaskManager.EventSourcing
{
    public class EventsStreamsVersionChanged : Exception
    {
        public IEnumerable<StreamVersionChangedError> Errors { get; protected set; }

        public EventsStreamsVersionChanged(IEnumerable<StreamVersionChangedError> errors)
            : base(BuildMessage(errors))
        {
            Errors = errors;
        }

        /// <summary>
        /// The error sequence is enumerated here and again by whoever reads Errors.
        /// </summary>
        private static string BuildMessage(IEnumerable<StreamVersionChangedError> errors)
        {
            return
                "Versions of events stream has changed:" + Environment.NewLine
                + string.Join(Environment.NewLine, errors.Select(FormatErrorMessage))
                ;
        }

        /// <summary>
        /// A null expected version prints as nothing, e.g. "StreamId=s1, expected version: ,
        /// provided version: 3".
        /// </summary>
        private static string FormatErrorMessage(StreamVersionChangedError error)
        {
            return $"StreamId={error.StreamId}, expected version: {error.ExpectedUnmutatedVersion}, provided version: {error.ProvidedUnmutatedVersion}";
        }
    }

    public class StreamVersionChangedError
    {
        public string StreamId { get; set; }
        public int? ExpectedUnmutatedVersion { get; set; }
        public int ProvidedUnmutatedVersion { get; set; }
    }
}
