/*
 * Fetches one attachment of an issue by issue id and numeric attachment id and projects it into
 * the Attachment model; it returns null when nothing matches.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Models;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues
{
    public class IssueAttachmentDetailsQuery : IAsyncQuery<Attachment>
    {
        private readonly string _issueId;
        /// <summary>
        /// The attachment id is numeric in the view but is returned as a string in the model's Id.
        /// </summary>
        private readonly long _attachmentId;
        
        public IssueAttachmentDetailsQuery(string issueId, long attachmentId)
        {
            _issueId = issueId;
            _attachmentId = attachmentId;
        }
        
        async public Task<Attachment> ExecuteAsync(IMaterializedViewsReadContext context)
        {
            // The projection is part of the query, so only the listed columns are mapped; the
            // author becomes CollaboratorUserId. SingleOrDefaultAsync throws if the issue and id
            // pair matches more than one row.
            return await context.View<IssueAttachmentView>().Where(ia => ia.IssueId == _issueId && ia.Id == _attachmentId)
                                .Select(ia =>
                                            new Attachment
                                            {
                                                CollaboratorUserId = ia.AuthorUserId,
                                                Id = ia.Id.ToString(),
                                                IssueId = ia.IssueId, 
                                                IssueOwnerId = ia.IssueOwnerId,
                                                Name = ia.Name,
                                                Extension = ia.Extension,
                                                Size = ia.Size,
                                                ThumbnailAvailable = ia.ThumbnailAvailable
                                            }).SingleOrDefaultAsync();
        }
    }
}
