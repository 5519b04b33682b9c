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
/// Represents a command to update the <see cref="IIssue.HasAssigneeInvitation"/> property of a <see cref="ProjectIssue"/> derived from a <see cref="Project"/>.
/// </summary>
/// <remarks>
/// This command is used to select or deselect the <see cref="IIssue.HasAssigneeInvitation"/> property for a specific project issue.
/// </remarks>
public class UpdateProjectIssueHasAssigneeInvitation : Command, ITransientCommand
{
    /// <summary>
    /// Gets a value indicating whether the command should be removed during a reversal operation.
    /// </summary>
    public bool RemoveDuringReversal { get; private set; }

    // This constructor is required for serialization/deserialization purposes.
    // It is not meant to be used directly in the application code.
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. 
    protected UpdateProjectIssueHasAssigneeInvitation()
#pragma warning restore CS8618
    {
        // Set only in this parameterless constructor, so a deserialized instance always reports
        // true, while the public constructor leaves it at false.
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
    /// Gets or sets a value indicating whether an assignee invitation is associated with the issue.
    /// </summary>
    public bool HasAssigneeInvitation { get; protected set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateProjectIssueHasAssigneeInvitation"/> class.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="issueId">The ID of the issue.</param>
    /// <param name="hasAssigneeInvitation">Indicates if the assignee invitation state is selected.</param>
    public UpdateProjectIssueHasAssigneeInvitation(Id<Project> projectId, Id<Issue> issueId, bool hasAssigneeInvitation)
    {
        // The handler for this command is marked obsolete and has an empty body, so these values
        // are carried but never applied to the issue.
        this.ProjectId = projectId;
        // Dispatching this command changes no state, whatever the identifiers are.
        this.IssueId = issueId;
        // Both true and false are accepted; no check is made against the issue's current value.
        this.HasAssigneeInvitation = hasAssigneeInvitation;
    }
}

/// <summary>
/// Handles the <see cref="UpdateProjectIssueHasAssigneeInvitation"/> command.
/// </summary>
[Obsolete]
public class UpdateProjectIssueHasAssigneeInvitationHandler : IHandleCommand<UpdateProjectIssueHasAssigneeInvitation>
{    
    /// <summary>
    /// Handles the specified <see cref="UpdateProjectIssueHasAssigneeInvitation"/> command.
    /// </summary>
    public void Handle(UpdateProjectIssueHasAssigneeInvitation command)
    {
    }
}
