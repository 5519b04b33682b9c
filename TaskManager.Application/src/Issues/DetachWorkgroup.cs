/*
 * Command to detach workgroup WorkgroupId from issue IssueId as EditorId; the handler reads that
 * workgroup's members.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DetachWorkgroup : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public Id<Workgroup> WorkgroupId
    {
        get;
        set;
    } = default!;
}
