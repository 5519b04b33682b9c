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
/// Represents a command to update the <see cref="IIssue.IsHelpRequested"/> property of a <see cref="ProjectIssue"/> derived from a <see cref="Project"/>.
/// </summary>
/// <remarks>
/// This command is used to select or deselect the <see cref="IIssue.IsHelpRequested"/> property for a specific project issue.
/// </remarks>
public class UpdateProjectIssueHelpRequested : Command, ITransientCommand
{
    /// <summary>
    /// Gets a value indicating whether the command should be removed during a reversal operation.
    /// </summary>
    public bool RemoveDuringReversal { get; private set; }

    // This constructor is required for serialization/deserialization purposes.
    // It is not meant to be used directly in the application code.
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. 
    protected UpdateProjectIssueHelpRequested()
#pragma warning restore CS8618
    {
        // Only this constructor sets the flag, so an instance made through the public constructor
        // keeps the default of false.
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
    /// Gets or sets a value indicating whether requires help is associated with the issue.
    /// </summary>
    public bool IsHelpRequested { get; protected set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateProjectIssueHelpRequested"/> class.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="issueId">The ID of the issue.</param>
    /// <param name="isHelpRequested">Indicates if the requires help state is selected.</param>
    public UpdateProjectIssueHelpRequested(Id<Project> projectId, Id<Issue> issueId, bool isHelpRequested)
    {
        // The matching handler is obsolete and does nothing, so this command leaves the issue
        // unchanged.
        this.ProjectId = projectId;
        // No check is made that the issue belongs to the given project.
        this.IssueId = issueId;
        // The value is stored as given, and neither true nor false has any effect once handled.
        this.IsHelpRequested = isHelpRequested;
    }
}

/// <summary>
/// Handles the <see cref="UpdateProjectIssueHelpRequested"/> command.
/// </summary>
[Obsolete]
public class UpdateProjectIssueHelpRequestedHandler : IHandleCommand<UpdateProjectIssueHelpRequested>
{    
    /// <summary>
    /// Handles the specified <see cref="UpdateProjectIssueHelpRequested"/> command.
    /// </summary>
    public void Handle(UpdateProjectIssueHelpRequested command)
    {
    }
}
