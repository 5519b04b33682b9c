/*
 * Defines the transient ActivitiesSeen command and its handler, which records when a collaborator
 * last saw an issue's activities. The handler requires a collaborator for command.UserId and loads
 * the seen log keyed by both issue and user. It moves that log's last-seen date to
 * ActivitiesSeenAt and saves it with the command.
 */
using System;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Application.Issues;

public class ActivitiesSeen : Command,  ITransientCommand
{
    /// <summary>
    /// Chains to the protected constructor, then stores the flag; RemoveDuringReversal has a
    /// private setter, so in this class only the constructors set it.
    /// </summary>
    public ActivitiesSeen(bool removeDuringReversal) : this()
    {
        RemoveDuringReversal = removeDuringReversal;
    }

    /// <summary>
    /// Without an argument the command is not removed during reversal.
    /// </summary>
    public ActivitiesSeen(bool? removeDuringReversal = null) : this(removeDuringReversal ?? false)
    {
    }

    /// <summary>
    /// Outside code cannot reach this constructor, so a call with no arguments binds to the
    /// overload with the optional nullable flag.
    /// </summary>
    protected ActivitiesSeen()
    {
    }

    public required Id<Issue> IssueId { get; init; }
    public required Id<User> UserId { get; init; }
    public required DateTime ActivitiesSeenAt { get; init; }
    public bool RemoveDuringReversal { get; private set; }
}

public class ActivitiesSeenHandler(ICollaboratorsRepository collaborators, IActivityStreamSeenLogRepository activityStreamSeenLogs) : IHandleCommand<ActivitiesSeen>
{
    public void Handle(ActivitiesSeen command)
    {
        Assert.ArgumentNotNull<ArgumentRequired>(collaborators.GetByUserId(command.UserId), "collaborator");
        
        var seenLog = activityStreamSeenLogs.GetForIssue(command.IssueId, command.UserId);
        seenLog.SetLastSeenDate(command.ActivitiesSeenAt);

        activityStreamSeenLogs.Save(seenLog, command);
    }
}
