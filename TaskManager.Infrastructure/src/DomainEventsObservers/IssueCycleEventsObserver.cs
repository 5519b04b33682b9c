/*
 * Keeps a per-cycle details read model in step with cycle and issue domain events, for the user
 * profile passed to the base observer. Each handler builds the view key from the event's cycle id
 * and hands the shared projection writer a mutation lambda plus the event, and the writer
 * initializes, updates, sets or removes the stored view. Cycle creation and issue archiving seed a
 * view; schedule events set the cycle type and its fields; start and repetition events move the
 * current and next occurrence dates; and repeat or skip events record the acknowledged occurrence
 * date. Revert undoes creation by removing the view.
 */
using System;
using TaskManager.Domain.Cycles.Events.CycleCreated;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.ReadModel.Cycles;
using TaskManager.Infrastructure.Views;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueRepeated;
using TaskManager.Domain.Issues.Events.IssueRepetitionSkipped;
using TaskManager.Application;
using TaskManager.Domain.Cycles.Events.CycleOccurencePerformed;
using TaskManager.Domain.Cycles.Events.CycleRepetitionOccured;
using TaskManager.Domain.Cycles.Events.DailySet;
using TaskManager.Domain.Cycles.Events.DayAndMonthSet;
using TaskManager.Domain.Cycles.Events.DayOfMonthSet;
using TaskManager.Domain.Cycles.Events.DaysOfWeekSet;
using TaskManager.Domain.Cycles.Events.CycleStarted;

namespace TaskManager.Infrastructure.DomainEventsObservers
{
    public class IssueCycleEventsObserver : UserDomainEventsObserver<IssueCycleEventsObserver>
    {
        /// <summary>
        /// Shared by every handler; each call keys the view through
        /// CycleDetailsViews.By.ViewId(cycleId), so one cycle maps to one view.
        /// </summary>
        private readonly MaterializedViewProjectionWriter<CycleDetailsView> _cycleWriter;

        public IssueCycleEventsObserver(UserProfile userProfile,
            MaterializedViewProjectionWriter<CycleDetailsView> cycleWriter)
            : base(userProfile)
        {
            _cycleWriter = cycleWriter;
        }

        public void When(IssueArchivedV5 issueArchived)
        {
            // An archived issue with no cycle has no cycle view to touch, so nothing is written.
            if (!issueArchived.CycleId.HasValue)
            {
                return;
            }

            // Initialize is used here as well as on cycle creation, so an archived repeating issue
            // seeds the view with its id and the occurrence date it last acknowledged; the date
            // comes from the captured issueArchived rather than the lambda's event argument.
            _cycleWriter.Initialize(
                CycleDetailsViews.By.ViewId(issueArchived.CycleId.Value),
                (view, e) =>
                    {
                        view.Id = e.CycleId;
                        view.IssueOccurrenceDate = issueArchived.AcknowledgedCycleOccurenceDate;
                    },
                issueArchived);
        }

        public void When(CycleCreatedV1 cycleCreated)
        {
            _cycleWriter.Initialize(
                CycleDetailsViews.By.ViewId(cycleCreated.CycleId),
                (view, e) => { view.Id = e.CycleId; },
                cycleCreated);
        }

        /// <summary>
        /// Undoes CycleCreatedV1 by removing the view under the same key its When handler
        /// initialized.
        /// </summary>
        public void Revert(CycleCreatedV1 cycleCreated)
        {
            _cycleWriter.Remove(CycleDetailsViews.By.ViewId(cycleCreated.CycleId), cycleCreated);
        }

        public void When(CycleRepetitionOccuredV1 cycleRepetitionOccured)
        {
            _cycleWriter.Update(
                CycleDetailsViews.By.ViewId(cycleRepetitionOccured.CycleId),
                (view, e) =>
                    {
                        view.NextOccurrenceDate = e.NextOccurenceDate;
                        view.CurrentOccurrenceDate = e.OccurenceDate;
                        // Reminders are merged key by key rather than replaced: if the view holds
                        // keys A and B and the event carries B and C, A stays, B is overwritten
                        // and C is added.
                        foreach (var reminder in e.Reminders)
                        {
                            view.Reminders[reminder.Key.Value] = reminder.Value;
                        }
                    },
                cycleRepetitionOccured);
        }

        /// <summary>
        /// Unlike V1, this version and V3 move only the two dates and leave stored reminders as
        /// they were.
        /// </summary>
        public void When(CycleRepetitionOccuredV2 cycleRepetitionOccured)
        {
            _cycleWriter.Update(
                CycleDetailsViews.By.ViewId(cycleRepetitionOccured.CycleId),
                (view, e) =>
                {
                    view.NextOccurrenceDate = e.NextOccurenceDate;
                    view.CurrentOccurrenceDate = e.OccurenceDate;
                },
                cycleRepetitionOccured);
        }

        public void When(CycleRepetitionOccuredV3 cycleRepetitionOccured)
        {
            _cycleWriter.Update(
                CycleDetailsViews.By.ViewId(cycleRepetitionOccured.CycleId),
                (view, e) =>
                {
                    view.NextOccurrenceDate = e.NextOccurenceDate;
                    view.CurrentOccurrenceDate = e.OccurenceDate;
                },
                cycleRepetitionOccured);
        }

        public void When(DayOfMonthSetV3 @event)
        {
            _cycleWriter.Update(
                CycleDetailsViews.By.ViewId(@event.CycleId),
                (view, e) =>
                    {
                        view.CycleType = CycleType.Month;
                        view.DayOfMonth = e.DayOfMonth;
                        // Day 1 sets the first-day flag and -1 the last-day flag; any other day,
                        // such as 15, clears both.
                        view.FirstDayOfMonth = e.DayOfMonth == 1;
                        view.LastDayOfMonth = e.DayOfMonth == -1;
                        view.Interval = e.Interval;
                        view.DueDateShift = e.DueDateShift;
                    },
                @event);
        }

        public void When(DaysOfWeekSetV1 @event)
        {
            _cycleWriter.Update(
                CycleDetailsViews.By.ViewId(@event.CycleId),
                (view, e) =>
                    {
                        // Only week fields are written; DayOfMonth, MonthOfYear and the
                        // first/last-day flags from an earlier monthly or yearly setting stay in
                        // the view.
                        view.CycleType = CycleType.Week;
                        view.DaysOfWeek = e.DaysOfWeek;
                        view.Interval = e.Interval;
                        view.DueDateShift = e.DueDateShift;
                    },
                @event);
        }

        public void When(DailySetV2 @event)
        {
            _cycleWriter.Update(
                CycleDetailsViews.By.ViewId(@event.CycleId),
                (view, e) =>
                    {
                        // Only type, interval and shift change, so week, month and year fields
                        // from an earlier setting are left as they were.
                        view.CycleType = CycleType.Day;
                        view.Interval = e.Interval;
                        view.DueDateShift = e.DueDateShift;
                    },
                @event);
        }

        public void When(DayAndMonthSetV2 @event)
        {
            _cycleWriter.Update(
                CycleDetailsViews.By.ViewId(@event.CycleId),
                (view, e) =>
                    {
                        // A yearly cycle stores both day and month, with the same first/last-day
                        // rule as the monthly case: Day 1 or -1 set the flags.
                        view.CycleType = CycleType.Year;
                        view.DayOfMonth = e.Day;
                        view.MonthOfYear = e.Month;
                        view.FirstDayOfMonth = e.Day == 1;
                        view.LastDayOfMonth = e.Day == -1;
                        view.Interval = e.Interval;
                        view.DueDateShift = e.DueDateShift;
                    },
                @event);
        }

        /// <summary>
        /// V1 sets both the current and next occurrence dates.
        /// </summary>
        public void When(CycleStartedV1 @event)
        {
            _cycleWriter.Update(
                CycleDetailsViews.By.ViewId(@event.CycleId),
                (view, e) =>
                    {
                        view.NextOccurrenceDate = e.NextOccurenceDate;
                        view.CurrentOccurrenceDate = e.OccurenceDate;
                    },
                @event);
        }

        /// <summary>
        /// V2 sets only the next occurrence date; the current occurrence date keeps whatever value
        /// the view already had.
        /// </summary>
        public void When(CycleStartedV2 @event)
        {
            _cycleWriter.Update(
                CycleDetailsViews.By.ViewId(@event.CycleId),
                (view, e) =>
                {
                    view.NextOccurrenceDate = e.NextOccurenceDate;
                },
                @event);
        }

        /// <summary>
        /// Repeated and skipped repetitions share one path, since both only acknowledge which cycle
        /// occurrence the issue has handled.
        /// </summary>
        public void When(IssueRepeatedV3 issueRepeated)
        {
            AcknowledgeIssueRepetition(issueRepeated.CycleId, issueRepeated.CycleOccurenceDate, issueRepeated);
        }
        
        public void When(IssueRepetitionIgnoredV2 issueRepetitionIgnored)
        {
            AcknowledgeIssueRepetition(issueRepetitionIgnored.CycleId, issueRepetitionIgnored.CycleOccurrenceDate, issueRepetitionIgnored);
        }

        /// <summary>
        /// Writes through SetSingle rather than Update. The lambda ignores its event parameter and
        /// works from the captured cycleId and occurrenceDate, which lets the two callers pass
        /// events whose date properties are named differently.
        /// </summary>
        private void AcknowledgeIssueRepetition(Common.Id<Domain.Cycles.Cycle> cycleId, DateTime occurrenceDate, IEvent @event)
        {
            _cycleWriter.SetSingle(
                CycleDetailsViews.By.ViewId(cycleId),
                (cycle, _) =>
                {
                    cycle.Id = cycleId;
                    cycle.IssueOccurrenceDate = occurrenceDate;
                },
                @event);
        }
    }
}
