/*
 * Declares an asynchronous store of state change records. A change is added with its correlation
 * token, user, source and start time, and is later marked finished for that user and token. The
 * store can also report whether a change touched views, and return a StateDiff of views changed
 * since a sync token for one device.
 */
using System;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Synchronization.StateChanges;

public interface IStateChangesDataStore
{
    /// <summary>
    /// Takes the user id as a plain string, unlike the Id&lt;User&gt; that the other members use.
    /// </summary>
    Task<string> GetCurrentChangeId(string userId);
    Task AddChange(
        IStateChangeCorrelationToken changeId,
        Id<User> userId,
        string source,
        DateTime startedAt);
    Task MarkChangeFinished(Id<User> userId, IStateChangeCorrelationToken changeId);
    Task<bool> HasChangedViews(IStateChangeCorrelationToken changeId);
    Task<StateDiff> GetChangedViewsSince(
        Id<User> userId,
        string syncToken,
        string deviceId);
}
