/*
 * Projects the mentions carried by issue comments into one view per comment, keyed by the issue
 * and comment ids. Comment creation, mention changes and issue archiving write views through the
 * projection writer. Comment removal and reverting an archive remove them. Creation and archiving
 * write views only for comments that have mentions, while a mention change writes one even when
 * the new list is empty.
 */
using System.Linq.Expressions;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues.Comments.Events;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.IssueComments.Models;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.Application;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class CommentMentionsObserver :
    UserDomainEventsObserver<CommentMentionsObserver>
{
    private readonly MaterializedViewProjectionWriter<CommentMentionsView> _writer;

    public CommentMentionsObserver(UserProfile userProfile,
        MaterializedViewProjectionWriter<CommentMentionsView> writer) 
        : base(userProfile)
    {
        _writer = writer;
    }

    public void When(CommentCreatedV6 commentCreated)
    {
        // Comments without mentions get no view when they are created.
        if (commentCreated.Mentions == null || !commentCreated.Mentions.Any())
            return;
        
        _writer.Initialize(
            new CommentMentionsViewById(commentCreated.IssueId, commentCreated.CommentId),
            (CommentMentionsView view, CommentCreatedV6 e) =>
            {
                // The id is rebuilt from the event rather than read from the specification, and
                // gives the same issueId;commentId string.
                var viewId = CommentMentionsViewById.BuildViewId(e.IssueId, e.CommentId);
                
                view.ViewId = viewId.Value;
                view.IssueId = e.IssueId.Value;
                view.CommentId = e.CommentId.Value;
                // Each mention is copied into a read-model CommentMention, with MentionedType
                // stored as its underlying Value.
                view.Mentions = e.Mentions
                    .Select(m => new CommentMention
                    {
                        MentionedText = m.MentionedText,
                        MentionedId = m.MentionedId,
                        MentionedType = m.MentionedType.Value
                    }).ToList();
            },
            commentCreated);
    }
    
    public void When(IssueArchivedV5 issueArchived)
    {
        // Returns early when the archived issue has no comments or none of its comments has
        // mentions.
        if(issueArchived.Comments == null || 
            issueArchived.Comments.All(x => x.Mentions == null || !x.Mentions.Any()))
            return;

        foreach (var comment in issueArchived.Comments)
        {
            if (comment.Mentions != null && comment.Mentions.Any())
            {
                // Writes one view per comment with mentions; the comment is passed to the writer
                // as a second argument for the callback.
                _writer.Initialize(
                    new CommentMentionsViewById(issueArchived.Id, comment.Id),
                    (CommentMentionsView view, IssueArchivedV5 e, ArchivedIssueCommentV2 comment) =>
                    {
                        var viewId = CommentMentionsViewById.BuildViewId(e.Id, comment.Id);
                    
                        view.ViewId = viewId.Value;
                        view.IssueId = e.Id.Value;
                        view.CommentId = comment.Id.Value;
                        view.Mentions = comment.Mentions!
                            .Select(m => new CommentMention
                            {
                                MentionedText = m.MentionedText,
                                MentionedId = m.MentionedId,
                                MentionedType = m.MentionedType.Value
                            }).ToList();
                    },
                    issueArchived,
                    comment);
                
            }
        }
    }
    
    /// <summary>
    /// Undoes the archive projection by removing the view of each comment with mentions, the same
    /// set the When handler wrote.
    /// </summary>
    public void Revert(IssueArchivedV5 issueArchived)
    {
        if(issueArchived.Comments == null)
            return;

        foreach (var comment in issueArchived.Comments)
        {
            if (comment.Mentions != null && comment.Mentions.Any())
            {
                _writer.Remove(new CommentMentionsViewById(issueArchived.Id, comment.Id), issueArchived);
            }
        }
    }

    public void When(CommentMentionsChangedV1 commentMentionsChanged)
    {
        _writer.Initialize(new CommentMentionsViewById(commentMentionsChanged.IssueId, commentMentionsChanged.CommentId),
            (CommentMentionsView view, CommentMentionsChangedV1 e) =>
            {
                // An existing ViewId is kept; only a view without one gets a newly built id.
                view.ViewId = view.ViewId ?? CommentMentionsViewById.BuildViewId(e.IssueId, e.CommentId);
                view.IssueId = e.IssueId;
                view.CommentId = e.CommentId;
                // A null mention list becomes an empty list, so the view stays with no mentions
                // instead of being removed.
                view.Mentions = e.Mentions?
                    .Select(m => new CommentMention
                    {
                        MentionedText = m.MentionedText,
                        MentionedId = m.MentionedId,
                        MentionedType = m.MentionedType.Value
                    }).ToList() ?? [];
            }, commentMentionsChanged);
    }
    
    public void When(CommentRemovedV1 commentRemoved)
    {
        // Removes the comment's view whether or not it had mentions.
        _writer.Remove(new CommentMentionsViewById(commentRemoved.IssueId, commentRemoved.CommentId), commentRemoved);
    }

    /// <summary>
    /// Specification that finds a comment's mentions view by its composite id.
    /// </summary>
    private class CommentMentionsViewById(Id<Domain.Issues.Issue> issueId, Id<Domain.Issues.Comments.Comment> commentId)
        : IViewByIdSpecification<CommentMentionsView>
    {
        private readonly ViewId _viewId = BuildViewId(issueId, commentId);

        public static ViewId BuildViewId(Id<Domain.Issues.Issue> issueId, Id<Domain.Issues.Comments.Comment> commentId)
            => new(string.Join(";", [issueId.Value, commentId.Value]));
        public Expression<Func<CommentMentionsView, bool>> Expression 
            => view => view.ViewId == _viewId.Value;
        public ViewId ViewId => _viewId;
    }
}
