/*
 * Maintains one IssueAttachmentView per attachment, keyed by the attachment id. Archived-issue
 * snapshots and attachment-added events initialize views and cap the names through IShortenString.
 * The marked-uploaded event sets only the Uploaded flag. Removal deletes a single view by its id.
 * Issue deletion deletes every view of that issue through a predicate spec on IssueId. The added
 * and marked-uploaded handlers pass an external change source from the factory to the writer; the
 * other handlers pass none.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Text;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.Issues.Events.AttachmentAdded;
using TaskManager.Domain.Issues.Events.AttachmentMarkedUploaded;
using TaskManager.Domain.Issues.Events.AttachmentRemoved;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueDeleted;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssueAttachmentsEventsObserver : UserDomainEventsObserver<IssueAttachmentsEventsObserver>
{
    /// <summary>
    /// Maximum length handed to the shortener for every attachment name this observer writes.
    /// </summary>
    private const int AttachmentNameMaxLength = 2000;

    private readonly MaterializedViewProjectionWriter<IssueAttachmentView> _writer;
    private readonly IShortenString _shortener;
    private readonly ICreateMaterializedViewChangeSource _changeSourceFactory;

    public IssueAttachmentsEventsObserver(
        UserProfile userProfile,
        MaterializedViewProjectionWriter<IssueAttachmentView> writer,
        IShortenString shortener,
        ICreateMaterializedViewChangeSource changeSourceFactory) : base(userProfile)
    {
        _writer = writer;
        _shortener = shortener;
        _changeSourceFactory = changeSourceFactory;
    }

    /// <summary>
    /// Calls Initialize once per attachment in the archived snapshot. Issue id and owner come from
    /// the archived issue, and everything else comes from the attachment. The shortener and the
    /// attachment are passed as arguments, so the lambda reads them from its own parameters.
    /// </summary>
    public void When(IssueArchivedV5 issueArchivedV1)
    {
        foreach (var attachment in issueArchivedV1.Attachments)
        {
            _writer.Initialize(new IssueAttachmentViewByViewId(attachment.Id), (view, e, shortener, attachment) =>
            {
                view.Id = attachment.Id;
                view.IssueId =  e.Id.Value;
                view.IssueOwnerId = e.IssueCreatorId.Value;
                view.AuthorUserId = attachment.AuthorUserId.Value;
                view.Name = shortener.ShortenString(attachment.Name, AttachmentNameMaxLength);
                view.ThumbnailAvailable = attachment.ThumbnailAvailable;
                view.Uploaded = attachment.Uploaded;
                view.Size = attachment.Size;
                view.Extension = attachment.Extension;
            },
            issueArchivedV1, _shortener, attachment);
        }
    }

    /// <summary>
    /// Copies the event's fields directly and shortens the name to the same 2000 cap used for
    /// archived snapshots.
    /// </summary>
    public void When(AttachmentAddedV2 attachmentAdded)
    {
        _writer.Initialize(
            new IssueAttachmentViewByViewId(attachmentAdded.AttachmentId),
            (view, e, shortener) =>
            {
                view.Id = e.AttachmentId;
                view.IssueId = e.IssueId;
                view.IssueOwnerId = e.IssueOwnerId;
                view.AuthorUserId = e.AuthorUserId;
                view.Name = shortener.ShortenString(e.Name, AttachmentNameMaxLength);
                view.ThumbnailAvailable = e.ThumbnailAvailable;
                view.Size = e.Size;
                view.Extension = e.Extension;
                view.Uploaded = e.Uploaded;
            },
            attachmentAdded, _shortener, _changeSourceFactory.CreateExternalChangeSource());
    }

    /// <summary>
    /// Goes through Initialize but writes only Uploaded, so no other field of the view is set here.
    /// </summary>
    public void When(AttachmentMarkedUploadedV1 attachmentMarkedUploaded)
    {
        _writer.Initialize(new IssueAttachmentViewByViewId(attachmentMarkedUploaded.AttachmentId),
            (view, _) => { view.Uploaded = true; }, attachmentMarkedUploaded,
            _changeSourceFactory.CreateExternalChangeSource());
    }

    public void When(AttachmentRemovedV1 attachmentRemoved)
    {
        _writer.Remove(new IssueAttachmentViewByViewId(attachmentRemoved.AttachmentId), attachmentRemoved);
    }

    /// <summary>
    /// Removes every attachment view of the deleted issue, not just one, by matching on IssueId
    /// instead of a view id.
    /// </summary>
    public void When(IssueDeletedV1 issueDeletedV1)
    {
        _writer.Remove(new IssueAttachmentByIssueId(issueDeletedV1.IssueId),
            issueDeletedV1);
    }

    /// <summary>
    /// Pairs a ViewId, the attachment id in decimal (42 gives "42"), with a query expression on Id.
    /// Both therefore point at the same view.
    /// </summary>
    private class IssueAttachmentViewByViewId : IViewByIdSpecification<IssueAttachmentView>
    {
        private readonly long _attachmentId;

        public IssueAttachmentViewByViewId(long attachmentId)
        {
            ViewId = new ViewId(attachmentId.ToString());
            _attachmentId = attachmentId;
        }

        public Expression<Func<IssueAttachmentView, bool>> Expression => view => view.Id == _attachmentId;

        public ViewId ViewId { get; }
    }

    private class IssueAttachmentByIssueId : IViewSpecification<IssueAttachmentView>
    {
        private readonly Id<Issue> _issueId;

        public IssueAttachmentByIssueId(Id<Issue> issueId)
        {
            _issueId = issueId;
        }

        /// <summary>
        /// Predicate used for the bulk removal on issue deletion.
        /// </summary>
        public Expression<Func<IssueAttachmentView, bool>> Expression => view => view.IssueId == _issueId.Value;
        
        /// <summary>
        /// In-memory delegate that mirrors Expression with the same IssueId comparison.
        /// </summary>
        public new Func<IssueAttachmentView, bool> Filter => view => view.IssueId == _issueId.Value;
    }
}
