/*
 * Removes an attachment from an issue, or blocks the id when the issue holds no such attachment.
 * Which removal runs depends on whether comments reference the attachment and whether the author
 * has the editor role. The activity stream records the removal only when no comment referenced it,
 * and the issue is saved after either branch.
 */
namespace TaskManager.Application.Issues;

using TaskManager.Common;
using EventSourcing.Commands;
using Activity = IssueActivities;
using Domain.Issues;
using Domain.Users;

public class RemoveAttachment : Command
{
    public long AttachmentId { get; set; }

    public Id<Issue> IssueId { get; set; }

    public Id<User> AuthorId { get; set; }
}

public class RemoveAttachmentHandler : IHandleCommand<RemoveAttachment>
{
    private readonly IIssuesRepository _issuesRepository;
    private readonly Collaborators.ICollaboratorsRepository _collaboratorsRepository;
    private readonly IUserRolesRepository _userRoles;
    private readonly IssueActivities.IIssueActivityStreamRepository _activityStreams;

    public RemoveAttachmentHandler(
        IIssuesRepository issuesRepository,
        Collaborators.ICollaboratorsRepository collaboratorsRepository,
        IUserRolesRepository userRoles,
        Activity.IIssueActivityStreamRepository activityStreams)
    {
        this._issuesRepository = issuesRepository;
        this._collaboratorsRepository = collaboratorsRepository;
        this._userRoles = userRoles;
        this._activityStreams = activityStreams;
    }

    public void Handle(RemoveAttachment command)
    {
        var issue = this._issuesRepository.GetById(command.IssueId);
        // Throws when the author is not a collaborator, before any change is made; the
        // collaborator is not used beyond this check.
        Assert.ArgumentNotNull(
            this._collaboratorsRepository.GetByUserId(command.AuthorId),
            "author");

        // Null when the author lacks the editor role, and that null chooses the comment-only
        // removal below.
        var issueEditor = this._userRoles.GetIssueEditor(command.AuthorId, command.IssueId);
        var attachment = issue.GetAttachment(command.AttachmentId);

        if (attachment != null)
        {
            var isAttachementExistsInAnyComments =
                issue.GetCommentsByAttachmentId(attachment.Id).Any();

            // An author without the editor role who removes a commented attachment only strips it
            // from comments. Every other case calls RemoveAttachment, which means the editor
            // passed there can be null when no comment references the attachment.
            if (isAttachementExistsInAnyComments && issueEditor is null)
            {
                issue.RemoveAttachmentFromComments(
                    command.AuthorId,
                    attachment);
            }
            else
            {
                issue.RemoveAttachment(issueEditor, attachment);
            }

            var issueActivityStream = this._activityStreams.GetForIssue(command.IssueId);
            // A removal that touched comments adds no activity entry, and the stream is saved only
            // when an entry was added.
            if (!isAttachementExistsInAnyComments)
            {
                issueActivityStream.AddAttachmentRemoved(
                    command.AuthorId,
                    command.AttachmentId,
                    attachment.Name);

                this._activityStreams.Save(issueActivityStream, command);
            }
        }
        else
        {
            // An id that matches no attachment is blocked instead of being ignored.
            issue.BlockAttachmentId(
                issueEditor,
                command.AttachmentId);
        }

        this._issuesRepository.Save(issue, command);
    }
}
