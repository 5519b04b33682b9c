/*
 * Lists the nine kinds of balloon notification; the values are implicit, so inserting a member
 * renumbers every member after it.
 */
namespace TaskManager.Infrastructure.PushNotifications.BalloonNotifications;

public enum BalloonType
{
	IssueReminder,
	IssueReceived,
	NewMessageIssueProposal,
	CloseIssueProposal,
	CommentReceived,
	IssuePingReceived,
	MessageFlaggedIssueProposal,
	IssueMovedToReview,
	CommentReactionAdded
}
