/*
 * Command carrying a project, issue and assignee id, marked as a transient command; its handler is
 * marked obsolete and has an empty body, so handling it changes nothing.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Projects;

public class UpdateProjectIssueAssigneeId : Command, ITransientCommand {
    /// <summary>
    /// Only this protected constructor sets RemoveDuringReversal to true; instances built with the
    /// public one keep false.
    /// </summary>
    protected UpdateProjectIssueAssigneeId() {
        RemoveDuringReversal = true;
    }

    public UpdateProjectIssueAssigneeId(Id<Project> projectId, Id<Issue> issueId, Id<User> assigneeId) {
        ProjectId = projectId;
        IssueId = issueId;
        AssigneeId = assigneeId;
    }

    public bool RemoveDuringReversal { get; private set; }

    public Id<Project> ProjectId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> AssigneeId { get; protected set; }
}

[Obsolete]
public class UpdateProjectIssueAssigneeIdHandler : IHandleCommand<UpdateProjectIssueAssigneeId> {
    public void Handle(UpdateProjectIssueAssigneeId command) { }
}
