namespace TaskManager.ReadModel.IssueComments.Queryable;

internal static class IssueCommentMentionsQuery
{
    /// <summary>
    /// The mentions in the comments of the given issues, one row per comment.
    /// </summary>
    internal static readonly Queryable.IssuesCommentsMentionsFunc IssuesCommentMentions = Queryable.IssuesCommentsMentions;
}
