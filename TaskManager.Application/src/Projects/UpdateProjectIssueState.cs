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
/// Represents a command to update the <see cref="IIssue.State"/> property of a <see cref="ProjectIssue"/> derived from a <see cref="Project"/>.
/// </summary>
/// <remarks>
/// This command is used to update the <see cref="IIssue.State"/> property for a specific project issue.
/// </remarks>
public class UpdateProjectIssueState : Command, ITransientCommand
{
    /// <summary>
    /// Gets a value indicating whether the command should be removed during a reversal operation.
    /// </summary>
    public bool RemoveDuringReversal { get; private set; }

    // This constructor is required for serialization/deserialization purposes.
    // It is not meant to be used directly in the application code.
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. 
    protected UpdateProjectIssueState()
#pragma warning restore CS8618
    {
        // The flag is true only for deserialized instances; instances from the public constructor
        // keep false.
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
    /// Gets the current state of the issue associated with this command.
    /// </summary>
    public IssueState State { get; protected set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateProjectIssueState"/> class.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="issueId">The ID of the issue.</param>
    /// <param name="state">The new state of the issue.</param>
    public UpdateProjectIssueState(Id<Project> projectId, Id<Issue> issueId, IssueState state)
    {
        // The obsolete handler has an empty body, so the state is recorded on the command and
        // nothing else.
        this.ProjectId = projectId;
        this.IssueId = issueId;
        // Any value of the enum is stored; no transition rule between states is enforced here.
        this.State = state;
    }
}

/// <summary>
/// Handles the <see cref="UpdateProjectIssueState"/> command.
/// </summary>
[Obsolete]
public class UpdateProjectIssueStateHandler : IHandleCommand<UpdateProjectIssueState>
{    
    /// <summary>
    /// Handles the specified <see cref="UpdateProjectIssueState"/> command.
    /// </summary>
    public void Handle(UpdateProjectIssueState command)
    {
    }
}
