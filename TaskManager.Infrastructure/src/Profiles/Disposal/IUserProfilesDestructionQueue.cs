/*
 * Declares a queue of profile-destruction requests with a peek-then-dequeue protocol. Callers
 * enqueue by user id, peek at the next request with cancellation, then dequeue that same request
 * object. Signal is a WaitHandle that callers can wait on.
 */
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Profiles.Disposal;

public interface IUserProfilesDestructionQueue
{
    WaitHandle Signal { get; }

    Task EnqueueUserProfileDestruction(Id<User> userId);

    Task<UserProfileDestructionRequest> PeekNextRequest(CancellationToken cancellationToken);

    Task Dequeue(UserProfileDestructionRequest request);
}
