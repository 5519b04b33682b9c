/*
 * Enumerates the kinds of entry an issue activity stream records. Each member has an explicit
 * number, so reordering members changes no value. A new kind takes the next unused number, which
 * is 40 after CommentTranscriptionChanged.
 */
namespace TaskManager.Domain.IssueActivities;

public enum ActivityType
{
    /// <summary>
    /// Zero is the default of an unset ActivityType field, so a field that was never assigned reads
    /// as Unknown.
    /// </summary>
    Unknown = 0,
    AcceptedByAssignee = 1,
    RejectedByAssignee = 2,
    ReminderActivated = 3,
    AssigneeInvitationCancelled = 4,
    AttachmentAdded = 5,
    AttachmentRemoved = 6,
    ChecklistItemChecked = 7,
    CommentCreated = 8,
    CommentRemoved = 9,
    CommentTextChanged = 10,
    CycleRemoved = 11,
    DueDateRemoved = 12,
    DueDateSet = 13,
    HelpProvided = 14,
    HelpRequestCancelled = 15,
    HelpRequested = 16,
    IssueActivatedAfterDelay = 17,
    IssueCreated = 18,
    IssueDelegated = 19,
    IssueDelegationCancelled = 20,
    IssueDelegationReverted = 21,
    IssueDescriptionChanged = 22,
    IssueMovedToReview = 23,
    IssueReopened = 24,
    IssueRepeated = 25,
    IssueResolved = 26,
    IssueReviewDeclined = 27,
    IssueReviewWithdrawn = 28,
    IssueTitleChanged = 29,
    MailReceived = 30,
    PingedByYou = 31,
    RequesterChanged = 32,
    RequesterAccepted = 33,
    RequesterInvitationReverted = 34,
    RequesterInvited = 35,
    RequesterRejected = 36,
    YouHaveBeenPinged = 37,
    UserPingedPublicly = 38,
    CommentTranscriptionChanged = 39,
}
