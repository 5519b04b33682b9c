/*
 * Declares copying attachments from one issue to another, given the id and owner of both issues
 * and a string-to-string map supplied by the caller.
 */
using System.Collections.Generic;
using System.Threading;
namespace TaskManager.Application.Attachments;
public interface IAttachmentsDuplicationService
{
  Task DuplicateAttachments(IAttachmentsService.IssueData sourceIssue, IAttachmentsService.IssueData newIssue, Dictionary<string, string> attachmentsMap, CancellationToken cancellationToken);
}
