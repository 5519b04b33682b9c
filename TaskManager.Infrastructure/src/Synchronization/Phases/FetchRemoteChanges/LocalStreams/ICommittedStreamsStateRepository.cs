/*
 * Declares a lookup that returns the LocalStreamsState kept for a single user, keyed by Id<User>.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;

public interface ICommittedStreamsStateRepository
{
    LocalStreamsState Get(Id<User> userId);
}
