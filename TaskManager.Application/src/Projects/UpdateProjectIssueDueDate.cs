/*
 * Command carrying a project, issue and optional due date, marked as a transient command; its
 * handler is obsolete and empty, so dispatching it leaves all state unchanged.
 */
using System;
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.Application.Projects;

public class UpdateProjectIssueDueDate : Command, ITransientCommand {
    /// <summary>
    /// RemoveDuringReversal becomes true only through this protected constructor; the public
    /// constructor leaves it false.
    /// </summary>
    protected UpdateProjectIssueDueDate() {
        RemoveDuringReversal = true;
    }

    public UpdateProjectIssueDueDate(Id<Project> projectId, Id<Issue> issueId, DateOnly? dueDate) {
        ProjectId = projectId;
        IssueId = issueId;
        DueDate = dueDate;
    }

    public bool RemoveDuringReversal { get; private set; }

    public Id<Project> ProjectId { get; protected set; }
    public Id<Issue> IssueId { get; protected set; }
    /// <summary>
    /// Nullable, so a command may carry no due date.
    /// </summary>
    public DateOnly? DueDate { get; protected set; }
}

[Obsolete]
public class UpdateProjectIssueDueDateHandler : IHandleCommand<UpdateProjectIssueDueDate> {
    public void Handle(UpdateProjectIssueDueDate command) { }
}
