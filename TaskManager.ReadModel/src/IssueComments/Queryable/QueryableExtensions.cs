/*
 * Extension-method forms, so the comment reaction and mention queries can chain off an
 * assignations queryable. Each one forwards its two arguments unchanged to the Queryable method of
 * the same name.
 */
using TaskManager.ReadModel.IssueComments.Queryable.Data;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.Issues.Queryable.Data;

namespace TaskManager.ReadModel.IssueComments.Queryable;

/// <summary>
/// The queryables of <see cref="Queryable"/> called on the issues' assignations.
/// </summary>
internal static class QueryableExtensions
{
    internal static IQueryable<IssueCommentReaction> IssuesCommentsReactions(this IQueryable<IssueListAssignation> issues,
        IQueryable<CommentReactionsView> commentsReactions)
        => Queryable.IssuesCommentsReactions(issues, commentsReactions);

    /// <summary>
    /// InboxQuery calls this on its null-context issue assignations.
    /// </summary>
    internal static IQueryable<IssueCommentMentions> IssuesCommentsMentions(this IQueryable<IssueListAssignation> issues,
        IQueryable<CommentMentionsView> commentsMentions)
        => Queryable.IssuesCommentsMentions(issues, commentsMentions);
}
