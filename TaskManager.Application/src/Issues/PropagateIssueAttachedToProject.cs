/*
 * Defines an obsolete transient command for attaching an issue to a project. Its handler's Handle
 * does nothing, so dispatching the command changes no state.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Application.Projects;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

[Obsolete("Don't use, attach to project directly")]
public class PropagateIssueAttachedToProject : Command, ITransientCommand
{
    public Id<Issue> IssueId { get; set; }
    public Id<Project> ProjectId { get; set; }
    public DateTime AttachedAt { get; set; }
    public Id<Domain.Users.User> AttachedBy { get; set; }
    /// <summary>
    /// This is true unless the sender sets it otherwise.
    /// </summary>
    public bool RemoveDuringReversal { get; set; } = true;
}

public class PropagateIssueAttachedToProjectHandler : IHandleCommand<PropagateIssueAttachedToProject>
{
    public void Handle(PropagateIssueAttachedToProject command)
    {
    }
}
