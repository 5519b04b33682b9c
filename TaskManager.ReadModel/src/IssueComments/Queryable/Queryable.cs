/*
 * Provides two query builders that narrow comment mentions and comment reactions to the issues
 * present in a set of issue list assignations, projecting each match into a plain data record.
 * Both stay IQueryable, so the issue-id filter becomes a subquery run by the provider and nothing
 * executes until the result is enumerated, as by the lookup extensions.
 */
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.IssueComments.Queryable.Data;
using TaskManager.ReadModel.IssueComments.Views;

namespace TaskManager.ReadModel.IssueComments.Queryable;

internal static class Queryable
{
    /// <summary>
    /// A comment row is kept when its IssueId occurs anywhere in the assignations, so an issue
    /// listed in several assignations still yields each comment once.
    /// </summary>
    internal static readonly IssuesCommentsMentionsFunc IssuesCommentsMentions = (issues, commentsMentions) => (from commentMentionsView in commentsMentions
            where (from issue in issues select issue.IssueId).Contains(commentMentionsView.IssueId)
            select new IssueCommentMentions
            {
                IssueId = commentMentionsView.IssueId,
                CommentId = commentMentionsView.CommentId,
                Mentions = commentMentionsView.Mentions
            });

    internal static readonly IssuesCommentsReactionsFunc IssuesCommentsReactions = (issues, commentsReactions) => from commentReaction in commentsReactions
        where (from issue in issues select issue.IssueId).Contains(commentReaction.IssueId)
        select new IssueCommentReaction
        {
            IssueId = commentReaction.IssueId,
            CommentId = commentReaction.CommentId,
            ReactionType = commentReaction.ReactionType,
            UserId = commentReaction.UserId
        };

    internal delegate IQueryable<IssueCommentMentions> IssuesCommentsMentionsFunc(
        IQueryable<IssueListAssignation> issuesListsAssignations,
        IQueryable<CommentMentionsView> commentsMentions
    );

    internal delegate IQueryable<IssueCommentReaction> IssuesCommentsReactionsFunc(
        IQueryable<IssueListAssignation> issuesListsAssignations,
        IQueryable<CommentReactionsView> commentsReactions
    );
}
