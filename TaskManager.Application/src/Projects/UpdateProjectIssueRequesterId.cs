using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

/// <summary>
/// Represents a command to update the <see cref="IIssue.RequesterId"/> property of a <see cref="ProjectIssue"/> derived from a <see cref="Project"/>.
/// </summary>
/// <remarks>
/// This command is used to update the <see cref="IIssue.RequesterId"/> property for a specific project issue.
/// </remarks>
public class UpdateProjectIssueRequesterId : Command, ITransientCommand
{
    /// <summary>
    /// Gets a value indicating whether the command should be removed during a reversal operation.
    /// </summary>
    public bool RemoveDuringReversal { get; private set; }

    // This constructor is required for serialization/deserialization purposes.
    // It is not meant to be used directly in the application code.
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. 
    protected UpdateProjectIssueRequesterId()
#pragma warning restore CS8618
    {
        // Set only here; the public constructor below does not set it, so new instances default to
        // false.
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
    /// Gets the identifier of the requester associated with the issue.
    /// </summary>
    public Id<User> RequesterId { get; protected set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateProjectIssueRequesterId"/> class.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="issueId">The ID of the issue.</param>
    /// <param name="requesterId">The ID of the requester.</param>
    public UpdateProjectIssueRequesterId(Id<Project> projectId, Id<Issue> issueId, Id<User> requesterId)
    {
        // The handler for this command is obsolete and empty, so the requester is never applied.
        this.ProjectId = projectId;
        // No check is made that the issue and the project match.
        this.IssueId = issueId;
        // The identifier is non-nullable, so this command cannot express clearing the requester.
        this.RequesterId = requesterId;
    }
}

/// <summary>
/// Handles the <see cref="UpdateProjectIssueRequesterId"/> command.
/// </summary>
[Obsolete]
public class UpdateProjectIssueRequesterIdHandler : IHandleCommand<UpdateProjectIssueRequesterId>
{    
    /// <summary>
    /// Handles the specified <see cref="UpdateProjectIssueRequesterId"/> command.
    /// </summary>
    public void Handle(UpdateProjectIssueRequesterId command)
    {
    }
}
