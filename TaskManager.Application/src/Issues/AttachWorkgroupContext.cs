/*
 * Attaches an issue to a workgroup context, which the error text calls a board tag. The checks run
 * in a fixed order, and each one ends the call with InvalidOperation or a failed assertion. The
 * context must exist, its workgroup must exist, and the editor must be a member of that workgroup.
 * The issue must exist and must already belong to that same workgroup. The context is saved only
 * when AttachIssue reports a change.
 */
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.Domain.Workgroups.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class AttachWorkgroupContext : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public Id<WorkgroupContext> ContextId { get; set; }

    public AttachWorkgroupContext()
    {}
}

public class AttachWorkgroupContextHandler : IHandleCommand<AttachWorkgroupContext>
{
    private readonly IWorkgroupContextsRepository _workgroupContexts;
    private readonly IWorkgroupsRepository _workgroups;
    private readonly IIssuesRepository _issues;

    public AttachWorkgroupContextHandler(IWorkgroupContextsRepository workgroupContexts, IWorkgroupsRepository workgroups,
        IIssuesRepository issues)
    {
        _workgroupContexts = workgroupContexts;
        _workgroups = workgroups;
        _issues = issues;
    }

    public void Handle(AttachWorkgroupContext command)
    {
        var context = _workgroupContexts.GetById(command.ContextId);
        if (context == null)
        {
            throw new InvalidOperation($"WorkgroupContext {command.ContextId} does not exist");
        }

        var workgroup = _workgroups.GetById(context.WorkgroupId);
        if (workgroup == null)
        {
            throw new InvalidOperation($"Workgroup {context.WorkgroupId} does not exist");
        }

        Assert.True<WorkgroupMemberRequired>(workgroup.IsUserMember(command.EditorId), $"User {command.EditorId} is not a member of the workgroup");

        var issue = _issues.GetById(command.IssueId);
        if (issue == null)
        {
            throw new InvalidOperation($"Issue {command.IssueId} does not exist");
        }

        // Both an issue with no workgroup and one in another workgroup fail here; for example, an
        // issue in workgroup A and a context in workgroup B are rejected.
        if (!issue.WorkgroupId.HasValue || issue.WorkgroupId.Value != context.WorkgroupId)
        {
            throw new InvalidOperation("Issue is not attached to the same workgroup as the board tag");
        }

        if (context.AttachIssue(command.EditorId, command.IssueId))
        {
            _workgroupContexts.Save(context, command);
        }
    }
}
