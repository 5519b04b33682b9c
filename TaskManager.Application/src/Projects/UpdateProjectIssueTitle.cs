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
/// Represents a command to update the <see cref="IIssue.Title"/> property of a <see cref="ProjectIssue"/> derived from a <see cref="Project"/>.
/// </summary>
/// <remarks>
/// This command is used to update the <see cref="IIssue.Title"/> property for a specific project issue.
/// </remarks>
public class UpdateProjectIssueTitle : Command, ITransientCommand
{
    /// <summary>
    /// Gets a value indicating whether the command should be removed during a reversal operation.
    /// </summary>
    public bool RemoveDuringReversal { get; private set; }

    // This constructor is required for serialization/deserialization purposes.
    // It is not meant to be used directly in the application code.
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. 
    protected UpdateProjectIssueTitle()
#pragma warning restore CS8618
    {
        // Only the deserialization path sets this flag, so a directly built command reports false.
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
    /// Gets the title of the issue associated with this command.
    /// </summary>
    public string Title { get; protected set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateProjectIssueTitle"/> class.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="issueId">The ID of the issue.</param>
    /// <param name="title">The new title of the issue.</param>
    public UpdateProjectIssueTitle(Id<Project> projectId, Id<Issue> issueId, string title)
    {
        // The matching handler is empty, so the title never reaches the issue.
        this.ProjectId = projectId;
        this.IssueId = issueId;
        // Null, empty or very long titles are all stored unchanged, and nothing checks them.
        this.Title = title;
    }
}

/// <summary>
/// Handles the <see cref="UpdateProjectIssueTitle"/> command.
/// </summary>
[Obsolete]
public class UpdateProjectIssueTitleHandler : IHandleCommand<UpdateProjectIssueTitle>
{    
    /// <summary>
    /// Handles the specified <see cref="UpdateProjectIssueTitle"/> command.
    /// </summary>
    public void Handle(UpdateProjectIssueTitle command)
    {
    }
}
