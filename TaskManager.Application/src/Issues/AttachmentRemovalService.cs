/*
 * Removes an issue attachment from the upload queue, the issue and the local upload store. Remove
 * first drops the queued upload item, then dispatches a RemoveAttachment command and awaits it.
 * The file is deleted from the upload store only afterwards, so an exception from the command
 * leaves that file in place.
 */
using System.Threading.Tasks;
using TaskManager.Application.Attachments;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class AttachmentRemovalService : IRemoveIssuesAttachment
{
    private readonly IAttachmentsStore _attachmentsStore;
    private readonly IAttachmentsUploadQueueRepository _uploadQueue;
    private readonly IDispatchCommand _commands;

    public AttachmentRemovalService(UserProfile profile, IAttachmentsUploadQueueRepository uploadQueue, IDispatchCommand commands)
    {
        _uploadQueue = uploadQueue;
        _commands = commands;
        // The attachments store is resolved once from the profile and reused for every Remove
        // call.
        _attachmentsStore = profile.GetAttachmentsStore();
    }
    
    public async Task Remove(Id<User> userId, Id<Issue> issueId, long attachmentId)
    {
        _uploadQueue.RemoveItem(attachmentId);
        
        await _commands.SendAsync<RemoveAttachment>(new RemoveAttachment()
        {
            AttachmentId = attachmentId,
            AuthorId = userId,
            IssueId = issueId
        });
        
        _attachmentsStore.UploadStore.RemoveAttachment(attachmentId);
    }
}
