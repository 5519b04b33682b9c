namespace TaskManager.ReadModel.IssueComments.Queryable;

internal static class IssueCommentReactionsQuery
{
    /// <summary>
    /// The reactions to the comments of the given issues, one row per reaction.
    /// </summary>
    internal static readonly Queryable.IssuesCommentsReactionsFunc IssuesCommentsReactions = Queryable.IssuesCommentsReactions;
}
