/*
 * Command reporting that an attachment of an issue finished uploading, identified by a numeric
 * attachment id, with the author's user id.
 */
using JetBrains.Annotations;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MarkAttachmentUploaded : Command
{
    public long AttachmentId { get; set; }
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public Id<Domain.Users.User> AuthorId { get; set; }

    // serialization ctor
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public MarkAttachmentUploaded() { }
}
