/*
 * Exception holding the unmutated and mutated versions that were provided; it passes no message to
 * Exception, so its message is the default one.
 */
namespace TaskManager.EventSourcing
{
    public class EventStreamWrongMutatedVersion : Exception
    {
        public int ProvidedUnmutatedVersion { get; }
        public int ProvidedMutatedVersion { get; }

        public EventStreamWrongMutatedVersion(int providedUnmutatedVersion, int providedMutatedVersion)
        {
            ProvidedMutatedVersion = providedMutatedVersion;
            ProvidedUnmutatedVersion = providedUnmutatedVersion;
        }
    }
}
