/*
 * Exposes reminders keyed by user id, so each user holds at most one, plus flags for pending and
 * for any reminder.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueReminders
{
    IReadOnlyDictionary<Id<User>, Reminder> Reminders { get; }
    bool HasPendingReminders { get; }
    bool HasAnyReminder { get; }
}
