/*
 * Holds one queued request to copy attachments from a source issue to a target issue, with both
 * owners and the attachments mapping.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;

namespace TaskManager.Local.Api.Infrastructure.Attachments;

public class AttachmentsDuplicationQueueItem
{
	public required Id<Issue> SourceIssueId { get; set; }

	public required Id<User> SourceIssueOwnerId { get; set; }

	public required Id<Issue> TargetIssueId { get; set; }

	public required Id<User> TargetIssueOwnerId { get; set; }

	public required Dictionary<string, string> AttachmentsMap { get; set; }

	/// <summary>
	/// Starts at zero; each claim by the repository raises it by one.
	/// </summary>
	public int Attempt { get; set; } = 0;
}
