/*
 * Exposes the ids of the users watching an issue, as a read-only collection.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueWatchers
{
    IReadOnlyCollection<Id<User>> Watchers { get; }
}
