/*
 * Keeps the event-sourced state of a repeating schedule tied to one issue, and records which
 * occurrences have come due. Public operations raise events through Apply, and the private When
 * overloads for each event type are where the fields change, so the stream constructor can rebuild
 * the state from stored events. Subclasses supply GetNextOccurence, which turns one occurrence
 * date into the next. Perform walks that forward to the latest date reached and records that
 * occurrence. While nothing is recorded, CurrentOccurrence and NextOccurence compute from the
 * start time.
 */
using System;
using System.Collections;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Common.Types;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Cycles.Events.CycleCreated;
using TaskManager.Domain.Cycles.Events.CycleOccurencePerformed;
using TaskManager.Domain.Cycles.Events.CycleRepetitionOccured;
using TaskManager.Domain.Cycles.Events.CycleStarted;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Cycles;

public abstract class Cycle : EventSourcedEntity<Cycle>, IAggregateRoot
{
    /// <summary>
    /// Start time taken from the started event; it is the base for the first occurrence while no
    /// occurrence is recorded.
    /// </summary>
    private DateTime _startedAt;
    /// <summary>
    /// Set only by a V3 repetition event; while it is null, NextOccurence is computed from the
    /// current occurrence.
    /// </summary>
    private CycleOccurence? _nextOccurence;

    public abstract string CycleType { get; }
    public override Id<Cycle> Id { get; protected set; } = null!;
    public Id<Issue> IssueId { get; protected set; } = null!;
    public Id<User> OwnerUserId { get; protected set; } = null!;
    public int Interval { get; protected set; }
    public int? DueDateShift { get; protected set; }
    public bool HasStarted { get; protected set; }

    /// <summary>
    /// With nothing recorded, the first occurrence is computed from the start time with isFirst
    /// set, so it is not pushed one interval ahead; otherwise the last recorded occurrence is
    /// current.
    /// </summary>
    public CycleOccurence CurrentOccurrence => !_occurrences.Any()
        ? GetNextOccurence(_startedAt, true)
        : _occurrences.Last!.Value;
    
    public CycleOccurence NextOccurence
    {
        get => _nextOccurence ?? GetNextOccurence(CurrentOccurrence.Date);
        protected set => _nextOccurence = value;
    }

    /// <summary>
    /// Recorded occurrences in the order their events were applied; BuildOccurence numbers new
    /// occurrences from this count.
    /// </summary>
    protected readonly LinkedList<CycleOccurence> _occurrences = [];

    protected Cycle(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents, streamVersion)
    {
    }

    /// <summary>
    /// The issue is checked for null before the created event is applied.
    /// </summary>
    protected Cycle(Id<Cycle> id, Collaborator owner, IIssue issue)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(issue, nameof(issue));
        Apply(new CycleCreatedV1(id, owner.UserId, issue.Id));
    }

    private void When(CycleCreatedV1 cycleCreated)
    {
        Id = cycleCreated.CycleId;
        IssueId = cycleCreated.IssueId;
        OwnerUserId = cycleCreated.OwnerUserId;
    }

    /// <summary>
    /// The computed next occurrence goes into the event, but the V2 handler reads only StartedAt
    /// from it.
    /// </summary>
    protected void Start(DateTime startDate)
    {
        var nextOccurenceDate = GetNextOccurence(startDate);
        Apply(new CycleStartedV2(Id, IssueId, nextOccurenceDate, startDate));
    }

    /// <summary>
    /// Older started events carry no separate start time, so the event's OccuredAt is taken as the
    /// start.
    /// </summary>
    private void When(CycleStartedV1 cycleStarted)
    {
        HasStarted = true;
        _startedAt = cycleStarted.OccuredAt;
    }

    private void When(CycleStartedV2 cycleStarted)
    {
        HasStarted = true;
        _startedAt = cycleStarted.StartedAt;
    }
    
    public bool Perform(DateTime repetitionDate)
    {
        if (!HasStarted)
        {
            Start(repetitionDate);
        }

        // A date before the current occurrence has nothing new to record.
        if (CurrentOccurrence.Date > repetitionDate)
            return false;
        
        var dateToIterateNextfrom = repetitionDate;
        
        var lastOccurence = CurrentOccurrence;        
        var occurence = GetNextOccurence(lastOccurence.Date);

        // Advances while the candidate has come due, so at the end lastOccurence is the latest
        // occurrence on or before the date and occurence is the one after it. Example, daily with
        // Interval 2 started on day 1 and nothing recorded: Perform(day 6) starts from day 1,
        // steps to day 3 and then day 5, and stops at day 7. It records day 5 with day 7 as next,
        // and day 3 is never recorded.
        while (dateToIterateNextfrom >= occurence.Date)
        {
            lastOccurence = occurence;
            occurence = GetNextOccurence(occurence.Date);
            
            // A next date that does not move forward would loop forever, so it throws instead.
            if (occurence.Date <= lastOccurence.Date)
            {
                throw new InfiniteCycleOccurrencesDetected(Id, lastOccurence.Date, occurence.Date, dateToIterateNextfrom);
            }
        }

        // If occurrences exist and the walk found nothing past the current one, that date is
        // already recorded. With nothing recorded, the first computed occurrence is recorded even
        // when no step was taken.
        if (_occurrences.Any() && lastOccurence.Date <= CurrentOccurrence.Date)
        {
            return false;
        }
            
        Apply(new CycleRepetitionOccuredV3(lastOccurence.CycleId, lastOccurence, occurence));
        
        return true;
    }

    /// <summary>
    /// Older repetition events carry no reminders or due date, so the occurrence is rebuilt with an
    /// empty reminder map and no due date.
    /// </summary>
    private void When(CycleRepetitionOccuredV1 cycleRepetitionOccured)
    {
        _occurrences.AddLast(BuildOccurence(cycleRepetitionOccured.OccurenceDate, cycleRepetitionOccured.NextOccurenceDate, new Dictionary<Id<User>,DateTime>(), null));
    }

    private void When(CycleRepetitionOccuredV2 cycleRepetitionOccured)
    {
        _occurrences.AddLast(BuildOccurence(cycleRepetitionOccured.OccurenceDate, cycleRepetitionOccured.NextOccurenceDate, new Dictionary<Id<User>, DateTime>(), null));
    }

    /// <summary>
    /// Besides appending the occurrence, stores the next occurrence from the event, so
    /// NextOccurence returns it instead of recomputing.
    /// </summary>
    private void When(CycleRepetitionOccuredV3 repetitionOccured)
    {
        _occurrences.AddLast(BuildOccurence(repetitionOccured.OccurenceDate, repetitionOccured.NextOccurenceDate, repetitionOccured.Reminders, repetitionOccured.DueDate));
        NextOccurence = new CycleOccurence(repetitionOccured.NextOccurenceDate, repetitionOccured.NextOccurenceNextOccurenceDate, repetitionOccured.NextOccurenceReminders, TaskManager.Common.Types.DateOnly.ExtractFromDatetime(repetitionOccured.NextOccurenceDueDate), Id, repetitionOccured.NextOccurenceNumber);
    }

    /// <summary>
    /// Numbers the occurrence one past the recorded count, which is the position it takes once
    /// appended.
    /// </summary>
    protected CycleOccurence BuildOccurence(DateTime date, DateTime nextOccurrenceDate, IDictionary<Id<User>, DateTime> remindersDates, DateTime? dueDate)
    {
        return new CycleOccurence(date, nextOccurrenceDate, remindersDates, TaskManager.Common.Types.DateOnly.ExtractFromDatetime(dueDate), Id, _occurrences.Count + 1);
    }

    /// <summary>
    /// Matches the recorded occurrence whose half-open range from Date up to NextOccurenceDate
    /// holds the date; returns null before the first range and past the last one.
    /// </summary>
    public CycleOccurence? GetCycleOccurence(DateTime date)
    {
        return _occurrences.FirstOrDefault(occurence => date >= occurence.Date && date < occurence.NextOccurenceDate);
    }
    
    /// <summary>
    /// isFirst asks for an occurrence at the given date rather than one interval later; DailyCycle
    /// does this with a zero interval.
    /// </summary>
    protected abstract CycleOccurence GetNextOccurence(DateTime dateTime, bool isFirst = false);

    public abstract void SetReminder(Collaborator user, DateTime reminder, DateTime reminderSetTime);
    public abstract void RemoveReminder(Collaborator editor);
}
