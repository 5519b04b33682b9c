/*
 * Queues attachment duplication instead of copying right away. Each call only inserts a row into
 * the duplication queue, and the background duplication service copies later. A request for a
 * target issue that is already queued is dropped by the repository's insert guard.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TaskManager.Application.Attachments;

namespace TaskManager.Local.Api.Infrastructure.Attachments;

public class AttachmentsDuplicationService : IAttachmentsDuplicationService
{
	private readonly AttachmentsDuplicationQueueRepository _attachmentsDuplicationQueue;

	public AttachmentsDuplicationService(AttachmentsDuplicationQueueRepository attachmentsDuplicationQueue)
	{
		_attachmentsDuplicationQueue = attachmentsDuplicationQueue;
	}

	public async Task DuplicateAttachments(
		IAttachmentsService.IssueData sourceIssue,
		IAttachmentsService.IssueData newIssue,
		Dictionary<string, string> attachmentsMap,
		CancellationToken cancellationToken)
	{
		// Attempt keeps its default of zero.
		await _attachmentsDuplicationQueue.AddItem(new AttachmentsDuplicationQueueItem
		{
			SourceIssueId = sourceIssue.Id,
			SourceIssueOwnerId = sourceIssue.OwnerId,
			TargetIssueId = newIssue.Id,
			TargetIssueOwnerId = newIssue.OwnerId,
			AttachmentsMap = attachmentsMap,
		});
	}
}
