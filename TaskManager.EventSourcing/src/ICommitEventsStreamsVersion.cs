/*
 * Records, in one asynchronous call, the committed version of each listed stream.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TaskManager.EventSourcing
{
    public interface ICommitEventsStreamsVersion
    {
        Task MarkStreamsAsCommitted(IReadOnlyCollection<StreamCommittedVersion> streamsCommittedVersions);
    }
}
