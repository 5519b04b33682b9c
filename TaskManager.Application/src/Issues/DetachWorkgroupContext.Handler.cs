/*
 * Removes an issue from a workgroup context, which only members of the context's workgroup may do.
 * The context and then its workgroup are loaded, and a missing one throws InvalidOperation with
 * its id in the message. An editor who is not a member fails the WorkgroupMemberRequired assertion
 * before anything changes. The context detaches the issue using the editor's user id rather than a
 * collaborator record, and the context is saved with the command.
 */
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Workgroups.Exceptions;
using TaskManager.EventSourcing.Commands;
using IssueEntity = TaskManager.Domain.Issues.Issue;
using TaskManager.Domain.WorkgroupContexts;

namespace TaskManager.Application.Issues;

public class DetachWorkgroupContextHandler : IHandleCommand<DetachWorkgroupContext>
{
    private readonly IWorkgroupContextsRepository _workgroupContexts;
    private readonly IWorkgroupsRepository _workgroups;

    public DetachWorkgroupContextHandler(IWorkgroupContextsRepository workgroupContexts, IWorkgroupsRepository workgroups)
    {
        _workgroupContexts = workgroupContexts;
        _workgroups = workgroups;
    }

    public void Handle(DetachWorkgroupContext command)
    {
        WorkgroupContext context = _workgroupContexts.GetById(command.ContextId)
                                   ?? throw new TaskManager.Common.Exceptions.InvalidOperation($"WorkgroupContext {command.ContextId} does not exist");

        var workgroup = _workgroups.GetById(context.WorkgroupId)
                        ?? throw new TaskManager.Common.Exceptions.InvalidOperation($"Workgroup {context.WorkgroupId} does not exist");

        // Membership is checked against the workgroup that owns the context, not one supplied by
        // the command.
        Assert.True<WorkgroupMemberRequired>(workgroup.IsUserMember(command.EditorId), $"User {command.EditorId} is not a member of the workgroup");

        context.DetachIssue(command.EditorId, command.IssueId);

        _workgroupContexts.Save(context, command);
    }
}
