/*
 * Common shape of an issue activity entry: its kind and its own id.
 */
using TaskManager.Common;

namespace TaskManager.Domain.IssueActivities;

public interface IIssueActivity
{
    public ActivityType ActivityType { get; }
    public Id<IIssueActivity> Id { get; }
}
