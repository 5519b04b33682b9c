/*
 * Keeps a per-issue project-details read model in step with project domain events. Each handler
 * builds a specification from the event's ids and passes it to the shared writer together with the
 * event and, for Initialize and Update, a lambda that edits the view. The two issue-adding events
 * seed a row keyed by project id and issue id. Issue-level change events each overwrite one or two
 * fields of that row, and detaching removes it. Deleting, closing or reopening a project, and
 * reverting its creation, select every row of the project through the ProjectId specification.
 * Domain issue states reach the view only through Map, which throws on values it does not list.
 */
using System;
using TaskManager.Application;
using TaskManager.Domain.Projects.Events;
using TaskManager.Domain.Projects.Events.IssueDetachedFromProject;
using TaskManager.Domain.Projects.Events.ProjectIssueAssigneeChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueDueDateChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueHelpRequestStateChanged;
using TaskManager.Domain.Projects.Events.ProjectIssuePendingAssigneeChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueRequesterChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueStateChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueTitleChanged;
using TaskManager.Domain.Projects.Events.ProjectIssueWorkgroupChanged;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class ProjectDetailsEventsObserver: UserDomainEventsObserver<ProjectDetailsEventsObserver>
{
    /// <summary>
    /// Shared by every handler below; it is injected once, and no handler keeps any other state.
    /// </summary>
    private readonly MaterializedViewProjectionWriter<ProjectDetailsView> _writer;

    /// <summary>
    /// The user profile only goes to the base class; this class does not read it.
    /// </summary>
    public ProjectDetailsEventsObserver(
        MaterializedViewProjectionWriter<ProjectDetailsView> writer,
        UserProfile userProfile) : base(userProfile)
    {
        _writer = writer;
    }

    // When adding new issue to a project that doesn't exist yet
    public void When(ProjectCreatedV4 projectCreated)
    {
        // The key pairs project id with issue id, so each issue of a project gets its own row and
        // the issue-level handlers below can find it with the same pair.
        _writer.Initialize(
            ProjectDetailsViews.By.ViewId(projectCreated.Id, projectCreated.IssueId),
            (view, @event) =>
            {
                view.ProjectId = @event.Id;
                view.IssueId = @event.IssueId;
                // The issue that creates the project has no parent, so it starts at the root of
                // the project tree with sort order 0 (set below).
                view.ParentIssueId = null;
                view.Title = @event.IssueTitle;
                view.RequesterId = @event.IssueRequesterId;
                view.AssigneeId = @event.IssueAssigneeId;
                view.PendingAssigneeId = @event.IssuePendingAssigneeId;
                view.IssueHasAssigneeInvitation = @event.IssueHasAssigneeInvitation;
                view.WorkgroupId = @event.IssueWorkgroupId;
                // Map throws for an unlisted domain state, so an unexpected state makes this
                // handler fail.
                view.IssueState = Map(@event.IssueState);
                // The null-conditional keeps a missing due date as null instead of calling
                // ToDateTime on it.
                view.DueDate = @event.IssueDueDate?.ToDateTime();
                view.IsHelpRequested = @event.IssueHasHelpRequested;
                // Rows seeded by either creation handler start unlocked; only the lock and unlock
                // events change this flag.
                view.IsLocked = false;
                view.SortOrder = 0;
                view.IsProjectClosed = false;
            },
            projectCreated
        );
    }

    /// <summary>
    /// The selection is by project id alone, so every row of the project is removed, including rows
    /// for issues attached after creation.
    /// </summary>
    public void Revert(ProjectCreatedV4 projectCreated)
    {
        _writer.RemoveAll(
            ProjectDetailsViews.By.ProjectId(projectCreated.Id),
            projectCreated
        );
    }

    // When adding new issue to an existing project
    public void When(IssueAttachedToProjectV3 issueAttachedToProject)
    {
        _writer.Initialize(
            ProjectDetailsViews.By.ViewId(issueAttachedToProject.ProjectId, issueAttachedToProject.IssueId),
            (view, @event) =>
            {
                view.ProjectId = @event.ProjectId;
                view.IssueId = @event.IssueId;
                // Unlike creation, an attached issue may sit under a parent, and its position
                // among siblings comes from the event's SortOrder.
                view.ParentIssueId = @event.ParentIssueId;
                view.Title = @event.IssueTitle;
                view.RequesterId = @event.IssueRequesterId;
                view.AssigneeId = @event.IssueAssigneeId;
                view.PendingAssigneeId = @event.IssuePendingAssigneeId;
                view.IssueHasAssigneeInvitation = @event.IssueHasAssigneeInvitation;
                view.WorkgroupId = @event.IssueWorkgroupId;
                view.IssueState = Map(@event.IssueState);
                view.DueDate = @event.IssueDueDate?.ToDateTime();
                view.IsHelpRequested = @event.IssueHasHelpRequested;
                view.IsLocked = false;
                view.SortOrder = issueAttachedToProject.SortOrder;
                view.IsProjectClosed = false;
            },
            issueAttachedToProject
        );
    }

    public void When(ProjectIssueLockedV1 projectIssueLocked)
    {
        // Lock and unlock only flip IsLocked on the single issue row and leave every other field
        // unchanged.
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssueLocked.ProjectId, projectIssueLocked.IssueId),
            (view, @event) =>
            {
                view.IsLocked = true;
            },
            projectIssueLocked
        );
    }

    public void When(ProjectIssueUnlockedV1 projectIssueUnlocked)
    {
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssueUnlocked.ProjectId, projectIssueUnlocked.IssueId),
            (view, @event) =>
            {
                view.IsLocked = false;
            },
            projectIssueUnlocked
        );
    }

    public void When(IssueDetachedFromProjectV1 issueDetachedFromProject)
    {
        // Only the row for this project and issue pair is selected; rows of other issues in the
        // project, including issues whose ParentIssueId points at this one, are not touched by
        // this call.
        _writer.Remove(
            ProjectDetailsViews.By.ViewId(issueDetachedFromProject.ProjectId, issueDetachedFromProject.IssueId),
            issueDetachedFromProject
        );
    }

    // Whole project deleted => delete all views for project
    public void When(ProjectDeletedV1 projectDeleted)
    {
        // The project's id is read from Id here, as in ProjectCreatedV4, while the close and open
        // events expose ProjectId.
        _writer.RemoveAll(
            ProjectDetailsViews.By.ProjectId(projectDeleted.Id),
            projectDeleted
        );
    }

    public void When(IssueMovedInProjectTreeV1 issueMovedInProjectTree)
    {
        // Parent and sort order are replaced together, because a move can change the issue's
        // position, its parent, or both.
        _writer.Update(
            ProjectDetailsViews.By.ViewId(issueMovedInProjectTree.ProjectId, issueMovedInProjectTree.IssueId),
            (view, @event) =>
            {
                view.ParentIssueId = @event.NewParentIssueId;
                view.SortOrder = @event.NewSortOrder;
            },
            issueMovedInProjectTree
        );
    }

    public void When(ProjectIssueStateChangedV2 projectIssueStateChanged)
    {
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssueStateChanged.ProjectId, projectIssueStateChanged.IssueId),
            (view, @event) =>
            {
                // The same Map as at creation, so the view only ever holds Open, InReview or
                // Resolved.
                view.IssueState = Map(@event.State);
            },
            projectIssueStateChanged
        );
    }

    public void When(ProjectIssueAssigneeChangedV1 projectIssueAssigneeChanged)
    {
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssueAssigneeChanged.ProjectId, projectIssueAssigneeChanged.IssueId),
            (view, @event) =>
            {
                view.AssigneeId = @event.AssigneeId;
            },
            projectIssueAssigneeChanged
        );
    }

    public void When(ProjectIssueDueDateChangedV1 projectIssueDueDateChanged)
    {
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssueDueDateChanged.ProjectId, projectIssueDueDateChanged.IssueId),
            (view, @event) =>
            {
                // A null DueDate on the event clears the stored date instead of leaving the old
                // one in place.
                view.DueDate = @event.DueDate?.ToDateTime();
            },
            projectIssueDueDateChanged
        );
    }

    public void When(ProjectIssueHelpRequestStateChangedV1 projectIssueHelpRequestStateChanged)
    {
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssueHelpRequestStateChanged.ProjectId, projectIssueHelpRequestStateChanged.IssueId),
            (view, @event) =>
            {
                view.IsHelpRequested = @event.IsHelpRequested;
            },
            projectIssueHelpRequestStateChanged
        );
    }

    public void When(ProjectIssueHasAssigneeInvitationChangedV1 projectIssueHasAssigneeInvitationChanged)
    {
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssueHasAssigneeInvitationChanged.ProjectId, projectIssueHasAssigneeInvitationChanged.IssueId),
            (view, @event) =>
            {
                // Updates the invitation flag only; PendingAssigneeId changes through its own
                // event below.
                view.IssueHasAssigneeInvitation = @event.HasAssigneeInvitation;
            },
            projectIssueHasAssigneeInvitationChanged
        );
    }

    public void When(ProjectIssuePendingAssigneeChangedV1 projectIssuePendingAssigneeChanged)
    {
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssuePendingAssigneeChanged.ProjectId, projectIssuePendingAssigneeChanged.IssueId),
            (view, @event) =>
            {
                view.PendingAssigneeId = @event.PendingAssigneeId;
            },
            projectIssuePendingAssigneeChanged
        );
    }

    public void When(ProjectIssueRequesterChangedV1 projectIssueRequesterChanged)
    {
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssueRequesterChanged.ProjectId, projectIssueRequesterChanged.IssueId),
            (view, @event) =>
            {
                view.RequesterId = @event.RequesterId;
            },
            projectIssueRequesterChanged
        );
    }

    public void When(ProjectIssueTitleChangedV1 projectIssueTitleChanged)
    {
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssueTitleChanged.ProjectId, projectIssueTitleChanged.IssueId),
            (view, @event) =>
            {
                view.Title = @event.Title;
            },
            projectIssueTitleChanged
        );
    }

    public void When(ProjectIssueWorkgroupChangedV1 projectIssueWorkgroupChanged)
    {
        _writer.Update(
            ProjectDetailsViews.By.ViewId(projectIssueWorkgroupChanged.ProjectId, projectIssueWorkgroupChanged.IssueId),
            (view, @event) =>
            {
                view.WorkgroupId = @event.WorkgroupId;
            },
            projectIssueWorkgroupChanged
        );
    }

    public void When(ProjectClosedV1 projectClosed)
    {
        // Uses the project-wide specification, so every issue row of the project gets the flag,
        // not one issue.
        _writer.Update(
            ProjectDetailsViews.By.ProjectId(projectClosed.ProjectId),
            (view, @event) =>
            {
                view.IsProjectClosed = true;
            },
            projectClosed
        );
    }
    
    public void When(ProjectOpenedV1 projectOpened)
    {
        // Mirrors the close handler: every row of the project is marked open again.
        _writer.Update(
            ProjectDetailsViews.By.ProjectId(projectOpened.ProjectId),
            (view, @event) =>
            {
                view.IsProjectClosed = false;
            },
            projectOpened
        );
    }

    /// <summary>
    /// Translates the domain enum to the read-model enum name by name, so Resolved becomes
    /// Resolved; any other value, including a member added to the domain enum later, throws
    /// ArgumentOutOfRangeException carrying that value.
    /// </summary>
    private static ProjectIssueState Map(Domain.Projects.ProjectIssueState domainState) =>
        domainState switch
        {
            Domain.Projects.ProjectIssueState.Open         => ProjectIssueState.Open,
            Domain.Projects.ProjectIssueState.InReview     => ProjectIssueState.InReview,
            Domain.Projects.ProjectIssueState.Resolved     => ProjectIssueState.Resolved,
            _ => throw new ArgumentOutOfRangeException(
                    nameof(domainState), domainState, "Unknown project issue state")
        };
}
