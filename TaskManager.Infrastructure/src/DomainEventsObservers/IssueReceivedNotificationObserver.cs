/*
 * Projects issue-received notification events into IssueReceivedNotificationView rows for one
 * user, through a MaterializedViewProjectionWriter. Creation events are kept only when that user
 * is the assignee. When the issue details view already exists, the new row takes its title and
 * reporter from it; otherwise a bare row is written and IssueCreatedV3 fills in the missing fields
 * later. Title changes, dismissals, activations and snoozes update rows by notification id or by
 * issue id, and the Revert handlers remove rows matched the same way.
 */
using System;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.AssigneeInvitations.Events;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events.TitleChanged;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers
{
  public partial class IssueReceivedNotificationObserver : UserDomainEventsObserver<IssueReceivedNotificationObserver>
  {
    /// <summary>
    /// Matches the single notification row whose view id equals the notification entity id.
    /// </summary>
    private class IssueReceivedNotificationByViewId : EntityIdAsViewIdSpecification<IssueReceivedNotification,
      IssueReceivedNotificationView>
    {
      public IssueReceivedNotificationByViewId(Id<IssueReceivedNotification> entityId) : base(entityId)
      {
      }

      public override System.Linq.Expressions.Expression<Func<IssueReceivedNotificationView, bool>> Expression =>
        view => view.Id == _entityId.Value;
    }

    private partial class IssueReceivedNotificationByIssueId : IViewSpecification<IssueReceivedNotificationView>
    {
      private readonly Id<Issue> _issueId;

      public IssueReceivedNotificationByIssueId(Id<Issue> issueId)
      {
        _issueId = issueId;
      }

      /// <summary>
      /// Matches every notification row of one issue, so updates and removals through this
      /// specification may touch several rows.
      /// </summary>
      public System.Linq.Expressions.Expression<Func<IssueReceivedNotificationView, bool>> Expression =>
        view => view.IssueId == _issueId.Value;

      public Func<IssueReceivedNotificationView, bool> Filter => view => IsSatisfiedBy(view);

      private bool IsSatisfiedBy(IssueReceivedNotificationView view) => Expression.Compile().Invoke(view);
    }

    private readonly MaterializedViewProjectionWriter<IssueReceivedNotificationView> _writer;
    private readonly IViewRepository<IssueDetailsView> _issues;
    /// <summary>
    /// The same profile is passed to the base; its user id is compared with the assignee so that
    /// only notifications for this user are kept.
    /// </summary>
    private readonly UserProfile _scopeUser;

    public IssueReceivedNotificationObserver(MaterializedViewProjectionWriter<IssueReceivedNotificationView> writer,
      IViewRepository<IssueDetailsView> issues, UserProfile userProfile) : base(userProfile)
    {
      _writer = writer;
      _issues = issues;
      _scopeUser = userProfile;
    }

    public void When(IssueReceivedNotificationCreatedV3 notificationCreated)
    {
      // Notifications for other assignees are ignored, so each user's projection holds only their
      // own.
      if (notificationCreated.AssigneeId != _scopeUser.UserId)
      {
        return;
      }

      var issue = _issues.GetByViewId(
        IssueDetailsViews.By.ViewId(notificationCreated.IssueId));
      // With the issue view present, the row is filled completely; without it, only id, issue id
      // and inactive state are set, and IssueCreatedV3 later supplies the title and reporter.
      if (issue != null)
      {
        _writer.Initialize(
          new IssueReceivedNotificationByViewId(notificationCreated.Id),
          (view, e) =>
          {
            // An id already on the view is kept; it is set only when unspecified.
            if (Id.IsUnspecified(view.Id))
            {
              view.Id = e.Id.Value;
            }

            view.IssueId = e.IssueId.Value;
            view.IssueTitle = issue.Title;
            view.IssueReporterUserId = notificationCreated.RequesterId.Value;
            view.AssigneeInvitationId = notificationCreated.AssigneeInvitationId.Value;
            // A new notification starts inactive; only IssueReceivedNotificationActivatedV1 sets
            // it to true.
            view.IsActive = false;
          },
          notificationCreated);
      }
      else
      {
        _writer.SetSingle(
          new IssueReceivedNotificationByViewId(notificationCreated.Id),
          (view, e) =>
          {
            if (Id.IsUnspecified(view.Id))
            {
              view.Id = e.Id.Value;
            }

            view.IsActive = false;
            view.IssueId = e.IssueId.Value;
          },
          notificationCreated);
      }
    }

    public void When(IssueCreatedV3 issueCreated)
    {
      _writer.Update(
        new IssueReceivedNotificationByIssueId(issueCreated.Id),
        (view, e) =>
        {
          // Only fields that are still missing get filled, so a title or reporter taken from the
          // issue details view at creation, or a later title change, is not overwritten.
          if (view.IssueTitle == null)
          {
            view.IssueTitle = e.Title;
          }

          if (Id.IsUnspecified(view.IssueReporterUserId))
          {
            view.IssueReporterUserId = e.RequesterId;
          }
        },
        issueCreated);
    }

    public void Revert(IssueCreatedV3 issueCreated)
    {
      // Removes every notification row for the issue whose creation is being reverted.
      _writer.Remove(new IssueReceivedNotificationByIssueId(issueCreated.Id), issueCreated);
    }

    public void Revert(IssueReceivedNotificationCreatedV2 receivedNotificationCreated)
    {
      _writer.Remove(new IssueReceivedNotificationByViewId(receivedNotificationCreated.Id), receivedNotificationCreated);
    }

    public void When(TitleChangedV1 issueTitleChanged)
    {
      _writer.Update(
        new IssueReceivedNotificationByIssueId(issueTitleChanged.IssueId),
        (view, e) =>
        {
          // Applies to all notification rows of the issue, not to one notification.
          view.IssueTitle = e.Title;
        },
        issueTitleChanged);
    }

    public void When(IssueReceivedNotificationDismissedV1 notificationDismissed)
    {
      _writer.Update(
        new IssueReceivedNotificationByViewId(notificationDismissed.Id),
        (view, e) =>
        {
          view.DismissedAt = e.DismissedAt;
          view.IsActive = false;
        },
        notificationDismissed);
    }

    public void When(IssueReceivedNotificationActivatedV1 activated)
    {
      _writer.Update(
        new IssueReceivedNotificationByViewId(activated.Id),
        (view, e) =>
        {
          // Clearing DismissedAt lets an activation undo an earlier dismissal.
          view.DismissedAt = null;
          view.ActivationId = e.ActivationId;
          view.IsActive = true;
          view.ActivatedAt = e.ActivatedAt;
        },
        activated);
    }

    public void When(IssueReceivedNotificationSnoozedV1 snoozed)
    {
      _writer.Update(
        new IssueReceivedNotificationByViewId(snoozed.Id),
        (view, e) =>
        {
          // Snoozing only deactivates; DismissedAt and the activation fields keep their values.
          view.IsActive = false;
        },
        snoozed);
    }
  }
}
