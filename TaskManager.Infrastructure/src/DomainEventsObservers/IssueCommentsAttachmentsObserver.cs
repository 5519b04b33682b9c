/*
 * Keeps one IssueCommentsAttachmentView for each attachment linked to a comment of an issue.
 * Comment creation and issue archiving initialize those links. Their Revert handlers remove the
 * same links, and detaching an attachment removes one link. Every row id comes from
 * CommentsAttachmentByViewId.BuildViewId, so a link written in one handler is found by the same
 * spec in another.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Issues.Comments.Events;
using TaskManager.Domain.Issues.Comments.Events.CommentAttachmentDetached;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueCommentsAttachmentsObserver : UserDomainEventsObserver<IssueCommentsAttachmentsObserver>
{
    private readonly MaterializedViewProjectionWriter<IssueCommentsAttachmentView> _writer;

    public IssueCommentsAttachmentsObserver(
        UserProfile userProfile,
        MaterializedViewProjectionWriter<IssueCommentsAttachmentView> writer) : base(userProfile)
    {
        _writer = writer;
    }

    /// <summary>
    /// Returns early when the comment has no attachments. Otherwise it writes one view per
    /// attachment: attachments 5 and 6 yield two views that share issue and comment ids.
    /// </summary>
    public void When(CommentCreatedV6 commentCreated)
    {
        if (!commentCreated.AttachmentsIds.Any())
        {
            return;
        }

        var issueId = commentCreated.IssueId;
        var commentId = commentCreated.CommentId;

        foreach (var attachmentId in commentCreated.AttachmentsIds)
        {
            // Only the attachment id is passed in. The issue and comment ids are read from the
            // event inside the lambda and rebuilt into the same id the spec uses.
            _writer.Initialize(new CommentsAttachmentByViewId(issueId, commentId, attachmentId), (v, e, attachmentId) =>
            {
                var issueId = e.IssueId;
                var commentId = e.CommentId;

                v.Id = CommentsAttachmentByViewId.BuildViewId(issueId, commentId, attachmentId).Value;
                v.CommentId = commentId.Value;
                v.IssueId = issueId.Value;
                v.AttachmentId = attachmentId;
            }, commentCreated, attachmentId);
        }
    }

    public void When(IssueArchivedV5 issueArchived)
    {
        // Skips the loops when no comment carries an attachment. The result matches running the
        // loops, which would write nothing.
        if (issueArchived.Comments.All(x => !x.AttachmentIds.Any()))
        {
            return;
        }

        var issueId = issueArchived.Id;
        
        foreach (var comment in issueArchived.Comments)
        {
            var commentId = comment.Id;

            foreach (var attachmentId in comment.AttachmentIds)
            {
                // The per-comment values are not single fields of the event, so the comment id and
                // issue id are passed to the lambda as arguments along with the attachment id.
                _writer.Initialize(new CommentsAttachmentByViewId(issueId, commentId, attachmentId),
                (v, e, attachmentId, commentId, issueId) =>
                {
                    v.Id = CommentsAttachmentByViewId.BuildViewId(issueId, commentId, attachmentId).Value;
                    v.CommentId = commentId.Value;
                    v.IssueId = issueId.Value;
                    v.AttachmentId = attachmentId;
                }, issueArchived, attachmentId, commentId, issueId);
            }
        }
    }

    /// <summary>
    /// Removes every link that the archived-issue handler would have created, walking the same
    /// comments and attachments. Empty lists simply leave the loops idle.
    /// </summary>
    public void Revert(IssueArchivedV5 issueArchived)
    {
        var issueId = issueArchived.Id;
        
        foreach (var comment in issueArchived.Comments)
        {
            foreach (var attachmentId in comment.AttachmentIds)
            {
                _writer.Remove(new CommentsAttachmentByViewId(issueId, comment.Id, attachmentId), issueArchived);
            }
        }
    }

    /// <summary>
    /// Mirrors the comment-created handler: it builds the same per-attachment ids and removes each
    /// link.
    /// </summary>
    public void Revert(CommentCreatedV6 commentCreatedV5)
    {
        if (!commentCreatedV5.AttachmentsIds.Any())
        {
            return;
        }

        var issueId = commentCreatedV5.IssueId;
        var commentId = commentCreatedV5.CommentId;

        foreach (var attachmentId in commentCreatedV5.AttachmentsIds)
        {
            _writer.Remove(new CommentsAttachmentByViewId(issueId, commentId, attachmentId), commentCreatedV5);
        }
    }

    /// <summary>
    /// Removes only the one link of this attachment to this comment.
    /// </summary>
    public void When(CommentAttachmentDetachedV1 attachmentDetached)
    {
        var issueId = attachmentDetached.IssueId;
        var commentId = attachmentDetached.CommentId;
        var attachmentId = attachmentDetached.AttachmentId;
        
        _writer.Remove(new CommentsAttachmentByViewId(issueId, commentId, attachmentId), attachmentDetached);
    }

    /// <summary>
    /// Builds the composite ViewId once and uses its string both as the ViewId and in the query on
    /// view.Id.
    /// </summary>
    private class CommentsAttachmentByViewId : IViewByIdSpecification<IssueCommentsAttachmentView>
    {
        private readonly string _id;

        public CommentsAttachmentByViewId(
            Id<Issue> issueId,
            Id<Comment> commentId,
            long attachmentId)
        {
            ViewId = BuildViewId(issueId, commentId, attachmentId);
            _id = ViewId.Value;
        }

        public Expression<Func<IssueCommentsAttachmentView, bool>> Expression => view => view.Id == _id;

        public ViewId ViewId { get; }

        /// <summary>
        /// Joins the string forms of the issue and comment ids and the attachment id with colons.
        /// For example, ids that render as "i1" and "c2" with attachment 12 give "i1:c2:12".
        /// </summary>
        public static ViewId BuildViewId(Id<Issue> issueId, Id<Comment> commentId, long attachmentId)
        {
            return new ViewId($"{issueId}:{commentId}:{attachmentId}");
        }
    }

    /// <summary>
    /// Matches every link of one attachment within an issue, whatever comment it belongs to.
    /// </summary>
    private class CommentsAttachmentByAttachmentId : IViewSpecification<IssueCommentsAttachmentView>
    {
        private readonly Id<Issue> _issueId;
        private readonly long _attachmentId;

        public CommentsAttachmentByAttachmentId(Id<Issue> issueId, long attachmentId)
        {
            _issueId = issueId;
            _attachmentId = attachmentId;
        }

        public Expression<Func<IssueCommentsAttachmentView, bool>> Expression =>
            x => x.IssueId == _issueId.Value && x.AttachmentId == _attachmentId;
        
        /// <summary>
        /// In-memory delegate with the same condition as Expression.
        /// </summary>
        public new Func<IssueCommentsAttachmentView, bool> Filter =>
            x => x.IssueId == _issueId.Value && x.AttachmentId == _attachmentId;
    }
}
