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
/// Represents a command to update the <see cref="IIssue.PendingAssigneeId"/> property of a <see cref="ProjectIssue"/> derived from a <see cref="Project"/>.
/// </summary>
/// <remarks>
/// This command is used to update the <see cref="IIssue.PendingAssigneeId"/> property for a specific project issue.
/// </remarks>
public class UpdateProjectIssuePendingAssigneeId : Command, ITransientCommand
{
    /// <summary>
    /// Gets a value indicating whether the command should be removed during a reversal operation.
    /// </summary>
    public bool RemoveDuringReversal { get; private set; }

    // This constructor is required for serialization/deserialization purposes.
    // It is not meant to be used directly in the application code.
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. 
    protected UpdateProjectIssuePendingAssigneeId()
#pragma warning restore CS8618
    {
        // Only this deserialization constructor sets the flag; an instance built with the public
        // constructor leaves it false.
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
    /// Initializes a new instance of the <see cref="UpdateProjectIssuePendingAssigneeId"/> class.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="issueId">The ID of the issue.</param>
    public UpdateProjectIssuePendingAssigneeId(Id<Project> projectId, Id<Issue> issueId)
    {
        // This command carries no assignee value at all, only the two identifiers.
        ProjectId = projectId;        
        // The handler is empty, so neither identifier is ever read.
        IssueId = issueId;
    }
}

/// <summary>
/// Handles the <see cref="UpdateProjectIssuePendingAssigneeId"/> command.
/// </summary>
[Obsolete]
public class UpdateProjectIssuePendingAssigneeIdHandler : IHandleCommand<UpdateProjectIssuePendingAssigneeId>
{    
    /// <summary>
    /// Handles the specified <see cref="UpdateProjectIssuePendingAssigneeId"/> command.
    /// </summary>
    public void Handle(UpdateProjectIssuePendingAssigneeId command)
    {
    }
}
