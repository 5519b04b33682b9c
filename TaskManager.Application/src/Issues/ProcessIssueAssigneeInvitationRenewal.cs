/*
 * Keeps an obsolete invitation renewal command and its handler available for dispatch; Handle
 * accepts the command and does nothing with it.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.Projects;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

[Obsolete("Left for backward compatibility")]
public class ProcessIssueAssigneeInvitationRenewal : Command
{
    /// <summary>
    /// Because this constructor is protected, only derived types can call it.
    /// </summary>
    protected ProcessIssueAssigneeInvitationRenewal()
    {
    }

    public Id<IssueAssigneeInvitation> InvitationId { get; set; }
}

[Obsolete]
public class ProcessIssueAssigneeInvitationRenewalHandler : IHandleCommand<ProcessIssueAssigneeInvitationRenewal>
{
    /// <summary>
    /// The body is empty, so processing this command changes no state.
    /// </summary>
    public void Handle(ProcessIssueAssigneeInvitationRenewal command)
    {
    }
}
