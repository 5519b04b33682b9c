/*
 * Finds a voice recording attached to one comment of an issue. It reads that issue's activity
 * stream from the materialized read context, then filters the stream's items in memory. It returns
 * the issue id and attachment id when the recording is found, otherwise null.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Models.Activities;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues
{
    public class RecordingDetails
    {
        public string IssueId { get; set; }
        public string RecordingAttachmentId { get; set; }
    }
    
    public class CommentRecordingDetailsQuery: IAsyncQuery<RecordingDetails>
    {
        private readonly string _issueId;
        private readonly string _commentId;
        private readonly string _attachmentId;

        public CommentRecordingDetailsQuery(string issueId, string commentId, string attachmentId)
        {
            _issueId = issueId;
            _commentId = commentId;
            _attachmentId = attachmentId;
        }
        
        async public Task<RecordingDetails> ExecuteAsync(IMaterializedViewsReadContext context)
        {
            // SingleOrDefaultAsync throws if more than one stream row has this issue id. If no row
            // matches, items is null, and the null-conditional chain below turns that into a null
            // result.
            var items = await context.View<IssueActivityStreamView>()
                                .Where(ia => ia.IssueId == _issueId)
                                .Select(ia => ia.Items)
                                .SingleOrDefaultAsync();
            
            // Only the first CommentAddedActivity with the matching comment id is searched; any
            // later activity with the same id is ignored.
            var commentActivity = items?.OfType<CommentAddedActivity>().FirstOrDefault(x => x.CommentId == _commentId);
            var attachment = commentActivity
                             ?.Contents
                             .OfType<CommentAddedActivity.RecordingContent>()
                             .FirstOrDefault(x => x.Recording?.AttachmentId == _attachmentId)?.Recording;

            return attachment != null ? new RecordingDetails
            {
                IssueId = _issueId,
                RecordingAttachmentId = attachment.AttachmentId

            } : null;
        }
    }
}
