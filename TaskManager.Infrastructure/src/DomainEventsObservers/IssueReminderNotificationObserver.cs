/*
 * Projects reminder events for issues and cycles into IssueReminderNotificationView rows belonging
 * to one user. Set, cycle-repetition and archive events for that user first mark the user's
 * current reminder row for the issue as removed through RemoveExistingReminder. They then add a
 * fresh row with a generated id, so earlier rows stay in place with RemovedAt set. Activation and
 * deactivation events update the current row, while the Revert handlers and CycleReminderRemovedV1
 * delete current rows outright. Every lookup goes through NotRemovedUserIssueReminder, which
 * ignores rows whose RemovedAt is set.
 */
using System;
using System.Collections.Generic;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Cycles.Events.CycleRepetitionOccured;
using TaskManager.Domain.Cycles.Events.CycleReminderRemoved;
using TaskManager.Domain.Cycles.Events.CycleReminderSet;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueReminderRemoved;
using TaskManager.Domain.Issues.Events.IssueReminderSet;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers
{
  public partial class IssueReminderNotificationObserver : UserDomainEventsObserver<IssueReminderNotificationObserver>
  {
    private readonly MaterializedViewProjectionWriter<IssueReminderNotificationView> _writer;
    private readonly IGenerateIdentifier _idGenerator;
    /// <summary>
    /// User id from the profile, compared against each event's user before a row is written.
    /// </summary>
    private readonly Id<User> _userId;

    public IssueReminderNotificationObserver(MaterializedViewProjectionWriter<IssueReminderNotificationView> writer,
      UserProfile userProfile,
      IGenerateIdentifier idGenerator) : base(userProfile)
    {
      _writer = writer;
      _idGenerator = idGenerator;
      _userId = userProfile.UserId;
    }

    public void When(CycleRepetitionOccuredV1 cycleRepetitionOccured)
    {
      // Reminders is keyed by user id with the reminder date as its value; only the entry for this
      // user produces a row.
      foreach (var reminder in cycleRepetitionOccured.Reminders)
      {
        if (reminder.Key == _userId)
        {
          // The previous current row is marked removed before Add; otherwise two rows would match
          // NotRemovedUserIssueReminder for the same issue and user.
          RemoveExistingReminder(cycleRepetitionOccured.IssueId, reminder.Key, cycleRepetitionOccured);

          _writer.Add(x =>
          {
            ApplyId(x);
            x.IssueId = cycleRepetitionOccured.IssueId;
            x.OwnerUserId = reminder.Key;
            x.ReminderDate = reminder.Value;
            // A repeated cycle starts a new reminder, so the activation and deactivation times are
            // cleared.
            x.ActivatedAt = null;
            x.DeactivatedAt = null;
            x.ReminderSetAt = cycleRepetitionOccured.OccuredAt;
          },
          cycleRepetitionOccured);
        }
      }
    }

    public void When(IssueArchivedV5 issueArchived)
    {
      // The archive event carries reminders for all users; without an entry for this user nothing
      // changes.
      if (!issueArchived.Reminders.TryGetValue(_userId, out var currentUserReminder))
      {
        return;
      }

      RemoveExistingReminder(issueArchived.Id, currentUserReminder.OwnerUserId, issueArchived);

      _writer.Add(x =>
      {
        ApplyId(x);
        x.IssueId = issueArchived.Id;
        x.OwnerUserId = currentUserReminder.OwnerUserId;
        x.ReminderDate = currentUserReminder.ReminderDate;
        x.ActivatedAt = currentUserReminder.ActivatedAt;
        x.DeactivatedAt = currentUserReminder.DeactivatedAt;
        // The archived reminder's own timestamps are copied, using its creation time as the set
        // time rather than the archive event's time.
        x.ReminderSetAt = currentUserReminder.CreatedAt;
      },
      issueArchived);
    }

    public void Revert(IssueArchivedV5 issueArchived)
    {
      // Mirrors When: nothing was written for this user, so nothing is removed.
      if (!issueArchived.Reminders.ContainsKey(_userId))
      {
        return;
      }

      // Deletes the current row instead of setting RemovedAt.
      _writer.Remove(
        new NotRemovedUserIssueReminder(issueArchived.Id, _userId),
        issueArchived);
    }

    public void When(IssueReminderSetV1 reminderSet)
    {
      if (reminderSet.UserId == _userId)
      {
        RemoveExistingReminder(reminderSet.IssueId, reminderSet.UserId, reminderSet);

        _writer.Add(x =>
        {
          ApplyId(x);
          x.IssueId = reminderSet.IssueId;
          x.OwnerUserId = reminderSet.UserId;
          x.ReminderDate = reminderSet.RemindAt;
          x.ActivatedAt = null;
          x.DeactivatedAt = null;
          x.ReminderSetAt = reminderSet.OccuredAt;
        },
        reminderSet);
      }
    }

    public void Revert(IssueReminderSetV1 reminderSet)
    {
      // Deletes the row that When(IssueReminderSetV1) added; the earlier row it marked removed
      // stays marked removed.
      _writer.Remove(
        new NotRemovedUserIssueReminder(reminderSet.IssueId, reminderSet.UserId),
        reminderSet);
    }

    public void When(IssueReminderSetV2 reminderSet)
    {
      if (reminderSet.UserId == _userId)
      {
        RemoveExistingReminder(reminderSet.IssueId, reminderSet.UserId, reminderSet);

        _writer.Add(x =>
        {
          ApplyId(x);
          x.IssueId = reminderSet.IssueId;
          x.OwnerUserId = reminderSet.UserId;
          x.ReminderDate = reminderSet.RemindAt;
          // Unlike V1, V2 carries activation and deactivation times, and these are copied onto the
          // new row.
          x.ActivatedAt = reminderSet.ActivatedAt;
          x.DeactivatedAt = reminderSet.DeactivatedAt;
          x.ReminderSetAt = reminderSet.OccuredAt;
        },
        reminderSet);
      }
    }

    public void Revert(IssueReminderSetV2 reminderSet)
    {
      _writer.Remove(
        new NotRemovedUserIssueReminder(reminderSet.IssueId, reminderSet.UserId),
        reminderSet);
    }

    public void When(IssueReminderRemovedV1 reminderRemoved)
    {
      _writer.Update(
        new NotRemovedUserIssueReminder(reminderRemoved.IssueId, reminderRemoved.UserId),
        (view, e) =>
        {
          // The removal time comes from ApplicationTime.UtcNow at projection time, not from the
          // event.
          view.RemovedAt = ApplicationTime.UtcNow;
        },
        reminderRemoved);
    }

    public void When(CycleReminderSetV1 reminderSet)
    {
      if (reminderSet.UserId == _userId)
      {
        RemoveExistingReminder(reminderSet.IssueId, reminderSet.UserId, reminderSet);

        _writer.Add(x =>
        {
          ApplyId(x);
          x.IssueId = reminderSet.IssueId;
          x.OwnerUserId = reminderSet.UserId;
          x.ReminderDate = reminderSet.ReminderDate;
          x.ActivatedAt = null;
          x.DeactivatedAt = null;
          x.ReminderSetAt = reminderSet.OccuredAt;
        },
        reminderSet);
      }
    }

    public void Revert(CycleReminderSetV1 reminderSet)
    {
      _writer.Remove(
        new NotRemovedUserIssueReminder(reminderSet.IssueId, reminderSet.UserId),
        reminderSet);
    }

    public void When(CycleReminderRemovedV1 reminderRemoved)
    {
      // A cycle reminder removal deletes the current row, whereas IssueReminderRemovedV1 only
      // marks it removed.
      _writer.Remove(
        new NotRemovedUserIssueReminder(reminderRemoved.IssueId, reminderRemoved.UserId),
        reminderRemoved);
    }

    public void When(IssueReminderActivatedV1 reminderActivated)
    {
      if (reminderActivated.UserId == _userId)
      {
        _writer.Update(
          new NotRemovedUserIssueReminder(reminderActivated.IssueId, reminderActivated.UserId),
          (view, e) =>
          {
            // Only the current row is touched; rows already marked removed keep their values.
            view.ActivatedAt = e.ActivatedAt;
          },
          reminderActivated);
      }
    }

    public void When(IssueReminderDeactivatedV1 reminderDeactivated)
    {
      if (reminderDeactivated.UserId == _userId)
      {
        _writer.Update(
          new NotRemovedUserIssueReminder(reminderDeactivated.IssueId, reminderDeactivated.UserId),
          (view, e) =>
          {
            view.DeactivatedAt = e.DeactivatedAt;
          },
          reminderDeactivated);
      }
    }

    /// <summary>
    /// Marks this user's current reminder row for the issue as removed by stamping RemovedAt with
    /// the current application time, passing the triggering event on to the writer.
    /// </summary>
    private void RemoveExistingReminder(Id<Issue> issueId, Id<User> ownerUserId, IEvent @event)
    {
      _writer.Update(
        new NotRemovedUserIssueReminder(issueId, ownerUserId),
        (view, e) =>
        {
          view.RemovedAt = ApplicationTime.UtcNow;
        },
        @event);
    }

    private void ApplyId(IssueReminderNotificationView view)
    {
      // An id is generated only when the new view has none, so any id already set is kept.
      if (string.IsNullOrEmpty(view.Id))
      {
        view.Id = _idGenerator.Next().ToString();
      }
    }

    private partial class NotRemovedUserIssueReminder : IViewSpecification<IssueReminderNotificationView>
    {
      private readonly Id<Issue> _issueId;
      private readonly Id<User> _userId;

      public NotRemovedUserIssueReminder(Id<Issue> issueId, Id<User> userId)
      {
        _issueId = issueId;
        _userId = userId;
      }

      /// <summary>
      /// A current reminder row has the same issue, the same owner, and no RemovedAt value.
      /// </summary>
      public System.Linq.Expressions.Expression<Func<IssueReminderNotificationView, bool>> Expression =>
        view => view.IssueId == _issueId.Value && view.OwnerUserId == _userId.Value && view.RemovedAt.HasValue == false;

      public Func<IssueReminderNotificationView, bool> Filter => view => IsSatisfiedBy(view);

      /// <summary>
      /// Compiles the expression on each call and evaluates it against one view in memory.
      /// </summary>
      private bool IsSatisfiedBy(IssueReminderNotificationView view) => Expression.Compile().Invoke(view);
    }
  }
}
