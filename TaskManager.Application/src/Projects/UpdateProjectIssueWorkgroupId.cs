using Microsoft.Extensions.Logging;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

/// <summary>
/// Represents a command to update the <see cref="IIssue.WorkgroupId"/> property of a <see cref="ProjectIssue"/> derived from a <see cref="Project"/>.
/// </summary>
/// <remarks>
/// This command is used to update the <see cref="IIssue.WorkgroupId"/> property for a specific project issue.
/// </remarks>
public class UpdateProjectIssueWorkgroupId : Command, ITransientCommand
{
    /// <summary>
    /// Gets a value indicating whether the command should be removed during a reversal operation.
    /// </summary>
    public bool RemoveDuringReversal { get; private set; }

    // This constructor is required for serialization/deserialization purposes.
    // It is not meant to be used directly in the application code.
#pragma warning disable CS8618 // Non-nullable field must contain a value when exiting constructor. 
    protected UpdateProjectIssueWorkgroupId()
#pragma warning restore CS8618
    {
        // Set only for deserialized instances; commands built with the public constructor keep the
        // default of false.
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
    /// Gets the identifier of the workgroup associated with the issue, or <c>null</c> if no workgroup is associated.
    /// </summary>
    public Id<Workgroup>? WorkgroupId { get; protected set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateProjectIssueWorkgroupId"/> class.
    /// </summary>
    /// <param name="projectId">The ID of the project.</param>
    /// <param name="issueId">The ID of the issue.</param>
    /// <param name="workgroupId">The ID of the workgroup.</param>
    public UpdateProjectIssueWorkgroupId(Id<Project> projectId, Id<Issue> issueId, Id<Workgroup>? workgroupId)
    {
        // The handler for this command is obsolete and empty, so the workgroup is never applied.
        this.ProjectId = projectId;
        this.IssueId = issueId;
        // Null is a valid value and stands for no associated workgroup.
        this.WorkgroupId = workgroupId;
    }
}

/// <summary>
/// Handles the <see cref="UpdateProjectIssueWorkgroupId"/> command.
/// </summary>
[Obsolete]
public class UpdateProjectIssueWorkgroupIdHandler : IHandleCommand<UpdateProjectIssueWorkgroupId>
{    
    /// <summary>
    /// Handles the specified <see cref="UpdateProjectIssueWorkgroupId"/> command.
    /// </summary>
    public void Handle(UpdateProjectIssueWorkgroupId command)
    {
    }
}
