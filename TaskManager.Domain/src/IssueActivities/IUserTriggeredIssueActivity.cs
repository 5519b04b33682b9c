/*
 * An issue activity that also carries the id of the editing user.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.IssueActivities;

public interface IUserTriggeredIssueActivity : IIssueActivity
{
    public Id<User> EditorUserId { get; }
}
