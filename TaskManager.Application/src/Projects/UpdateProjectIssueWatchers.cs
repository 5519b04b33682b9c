using System.ComponentModel.DataAnnotations;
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
/// Represents a command to update the <see cref="IIssue.Watchers"/> property of a <see cref="ProjectIssue"/> derived from a <see cref="Project"/>.
/// </summary>
/// <remarks>
/// This command is used to update the <see cref="IIssue.Watchers"/> property for a specific project issue.
/// </remarks>
public class UpdateProjectIssueWatchers : Command, ITransientCommand
{
    /// <summary>
    /// Gets a value indicating whether the command should be removed during a reversal operation.
    /// </summary>
    public bool RemoveDuringReversal { get; private set; }

    // This constructor is required for serialization/deserialization purposes.
    // It is not meant to be used directly in the application code.
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. 
    protected UpdateProjectIssueWatchers()
#pragma warning restore CS8618
    {
        // Only this constructor sets the flag; the public constructor leaves it at false.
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
    /// Gets the identifiers of the watchers.
    /// </summary>
    public IReadOnlyCollection<Id<User>> Watchers { get; protected set; } = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateProjectIssueWatchers"/> class.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="issueId">The ID of the issue.</param>
    /// <param name="watchers">The identifiers of the watchers.</param>
    public UpdateProjectIssueWatchers(Id<Project> projectId, Id<Issue> issueId, IReadOnlyCollection<Id<User>> watchers)
    {
        // The handler is obsolete and does nothing, so the watcher list is not applied.
        ProjectId = projectId;
        IssueId = issueId;
        // A null argument becomes an empty collection, so Watchers is never null; duplicate
        // identifiers are kept as given.
        Watchers = watchers ?? [];
    }
}

/// <summary>
/// Handles the <see cref="UpdateProjectIssueWatchers"/> command.
/// </summary>
[Obsolete]
public class UpdateProjectIssueWatchersHandler : IHandleCommand<UpdateProjectIssueWatchers>
{    
    /// <summary>
    /// Handles the specified <see cref="UpdateProjectIssueWatchers"/> command.
    /// </summary>
    public void Handle(UpdateProjectIssueWatchers command)
    {
    }
}
