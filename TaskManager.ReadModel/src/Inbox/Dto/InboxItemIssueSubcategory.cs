/*
 * Holds the subcategory strings for issue inbox items. Each value equals its constant name, so the
 * two must be kept in step.
 */
namespace TaskManager.ReadModel.Inbox.Dto;

public static class InboxItemIssueSubcategory
{
    public const string Draft = "Draft";
    /// <summary>
    /// Assignee invitation outcomes come as three values: received, accepted and rejected.
    /// </summary>
    public const string AssigneeInvitationReceived = "AssigneeInvitationReceived";
    public const string AssigneeInvitationAccepted = "AssigneeInvitationAccepted";
    public const string AssigneeInvitationRejected = "AssigneeInvitationRejected";
    public const string ActivatedAfterDelay = "ActivatedAfterDelay";
    public const string CycleOccurred = "CycleOccurred";
    /// <summary>
    /// Requester events have their own values, separate from the assignee ones above.
    /// </summary>
    public const string RequesterInvitationReceived = "RequesterInvitationReceived";
    public const string UserSetAsRequester = "UserSetAsRequester";
    public const string Reopened = "Reopened";
    public const string Available = "Available";
    public const string MovedToReview = "MovedToReview";
    public const string ReviewDeclined = "ReviewDeclined";
    public const string Resolved = "Resolved";
    public const string DelegationReverted = "DelegationReverted";
    /// <summary>
    /// Help requested and help provided form a pair, as do the two comment values below.
    /// </summary>
    public const string HelpRequested = "HelpRequested";
    public const string HelpProvided = "HelpProvided";
    public const string CommentReceived = "CommentReceived";
    public const string CommentReactionAdded = "CommentReactionAdded";
}
