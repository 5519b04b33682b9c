/*
 * String keys for each kind of user notification, covering comments, pings, review moves,
 * reactions, issues created from starred messages and team membership.
 */
namespace TaskManager.Domain.Notifications {
    public static class UserNotificationTypes {
        /// <summary>
        /// nameof makes each constant's value exactly its own member name.
        /// </summary>
        public const string IssueCommentCreated = nameof(IssueCommentCreated);
        public const string IssuePingCreated = nameof(IssuePingCreated);
        public const string IssueMovedToReview = nameof(IssueMovedToReview);
        public const string IssueCommentReactionAdded = nameof(IssueCommentReactionAdded);
        public const string IssueFromStarredMessageCreated = nameof(IssueFromStarredMessageCreated);
        public const string UserBecameProTeamMember = nameof(UserBecameProTeamMember);
    }
}
