/*
 * Queue of user ids waiting for synchronization. Ids can be appended asynchronously,
 * synchronously, or as a batch. GetUsersWaitingForSynchronization returns up to maxUsersCount ids,
 * and ChangeSignal is a WaitHandle to wait on for changes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Synchronization;

public interface IUsersSynchronizationQueue
{
    IEnumerable<Id<User>> GetUsersWaitingForSynchronization(int maxUsersCount);

    Task AppendAsync(Id<User> userId);

    void Append(Id<User> userId);

    void Append(IEnumerable<Id<User>> usersIds);

    WaitHandle ChangeSignal { get; }
}
