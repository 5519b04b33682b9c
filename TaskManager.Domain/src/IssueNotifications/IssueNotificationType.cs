/*
 * Kinds of issue notification, each with an explicit number. Members marked Obsolete stay in the
 * list, so their numbers remain occupied and later kinds cannot take them. New kinds continue from
 * 27.
 */
using System;

namespace TaskManager.Domain.IssueNotifications;

public enum IssueNotificationType
{
    /// <summary>
    /// Zero, the default value of an unset field, maps to Unknown.
    /// </summary>
    Unknown = 0,
    Draft = 1,
    AssigneeInvitationReceived = 2,

    [Obsolete]
    AssigneeInvitationAccepted = 3,

    AssigneeInvitationRejected = 4,
    ActivatedAfterDelay = 5,
    CycleOccurred = 6,

    [Obsolete]
    RequesterInvitationReceived = 7,

    UserSetAsRequester = 8,
    Reopened = 9,
    Available = 10,
    MovedToReview = 11,
    ReviewDeclined = 12,
    Resolved = 13,

    [Obsolete]
    DelegationReverted = 14,

    HelpRequested = 15,
    HelpProvided = 16,
    CommentReceived = 17,
    ManualPingReceived = 18,
    CommentReactionAdded = 19,
    MailStarred = 20,

    [Obsolete]
    UnassignedWorkgroupIssueAvailable = 21,

    SlackIssue = 22,
    QuickAdd = 23,
    UserAddedAsWatcher = 24,

    /// <summary>
    /// The inbox dismisses the issue's older notifications on these two, as on
    /// AssigneeInvitationAccepted.
    /// </summary>
    IssueDeleted = 25,
    MailArchived = 26,
}
