/*
 * Defines an obsolete transient command for detaching an issue from a project. It is paired with a
 * handler whose Handle body is empty, so dispatching the command changes no state.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Application.Projects;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

[Obsolete("Don't use, detach from project directly")]
public class PropagateIssueDetachedFromProject : Command, ITransientCommand
{
    public Id<Issue> IssueId { get; set; }
    public Id<Project> ProjectId { get; set; }
    public DateTime DetachedAt { get; set; }
    public Id<Domain.Users.User> DetachedBy { get; set; }
    /// <summary>
    /// This defaults to true when the sender leaves it unset.
    /// </summary>
    public bool RemoveDuringReversal { get; set; } = true;
}

public class PropagateIssueDetachedFromProjectHandler : IHandleCommand<PropagateIssueDetachedFromProject>
{
    public void Handle(PropagateIssueDetachedFromProject command)
    {
    }
}
