using Microsoft.Extensions.Logging;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

/// <summary>
/// Represents a command to update the <see cref="IIssue.PendingRequesterId"/> property of a <see cref="ProjectIssue"/> derived from a <see cref="Project"/>.
/// </summary>
/// <remarks>
/// This command is used to update the <see cref="IIssue.PendingRequesterId"/> property for a specific project issue.
/// </remarks>
[Obsolete]
public class UpdateProjectIssuePendingRequesterId : Command, ITransientCommand
{
    /// <summary>
    /// Gets a value indicating whether the command should be removed during a reversal operation.
    /// </summary>
    public bool RemoveDuringReversal { get; private set; }

    // This constructor is required for serialization/deserialization purposes.
    // It is not meant to be used directly in the application code.
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. 
    protected UpdateProjectIssuePendingRequesterId()
#pragma warning restore CS8618
    {
        // The class shows no public constructor, so this protected constructor is the only visible
        // way an instance is built, and it always sets the flag.
        this.RemoveDuringReversal = true;
    }

    /// <summary>
    /// Gets the identifier of the project associated with this command.
    /// </summary>
    public Id<Project> ProjectId { get; protected set; }

    /// <summary>
    /// Gets the identifier of the issue associated with this command.
    /// </summary>
    public Id<Issue> IssueId { get; protected set; }

    /// <summary>
    /// Gets the identifier of the pending requester associated with the issue, or <c>null</c> if no requester is associated.
    /// </summary>
    public Id<User>? PendingRequesterId { get; protected set; }
}

/// <summary>
/// Handles the <see cref="UpdateProjectIssuePendingRequesterId"/> command.
/// </summary>
[Obsolete]
public class UpdateProjectIssuePendingRequesterIdHandler : IHandleCommand<UpdateProjectIssuePendingRequesterId>
{    
    /// <summary>
    /// Handles the specified <see cref="UpdateProjectIssuePendingRequesterId"/> command.
    /// </summary>
    public void Handle(UpdateProjectIssuePendingRequesterId command)
    {
    }
}
