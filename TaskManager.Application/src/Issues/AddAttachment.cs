/*
 * Defines the AddAttachment command and the handler that adds a file attachment to an issue. The
 * handler loads the issue, requires the author to be a collaborator, resolves the author's editor
 * role on the issue, and builds a domain Attachment from the command's fields. An activity-stream
 * entry is prepared only when the issue accepts the attachment. The upload flag is applied either
 * way, and the issue is saved before the stream.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Application.Issues;

public class AddAttachment : Command
{
    public long AttachmentId { get; set; }
    public Id<Issue> IssueId { get; set; }
    public Id<User> AuthorId { get; set; }
    
    public string Name { get; set; }
    public bool IsThumbnailAvailable { get; set; }
    public string? Extension { get; set; }
    public long? Size { get; set; }
    public bool Uploaded { get; set; }
    
    public AddAttachment()
    {
    }
}

public class AddAttachmentHandler : IHandleCommand<AddAttachment>
{
    private readonly IIssuesRepository _issuesRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;
    private readonly IUserRolesRepository _userRoles;
    private readonly IIssueActivityStreamRepository _activityStreams;

    public AddAttachmentHandler(IIssuesRepository issuesRepository, ICollaboratorsRepository collaboratorsRepository,
        IUserRolesRepository userRoles, IIssueActivityStreamRepository activityStreams)
    {
        _issuesRepository = issuesRepository;
        _collaboratorsRepository = collaboratorsRepository;
        _userRoles = userRoles;
        _activityStreams = activityStreams;
    }

    public void Handle(AddAttachment command)
    {
        var issue = _issuesRepository.GetById(command.IssueId);
        Assert.ArgumentNotNull<ArgumentRequired>(_collaboratorsRepository.GetByUserId(command.AuthorId), "author");
        
        var editor = _userRoles.GetIssueEditor(command.AuthorId, command.IssueId);

        var attachment = new Attachment(command.AttachmentId, command.Name, command.IsThumbnailAvailable)
        {
            AuthorUserId = command.AuthorId, 
            Extension = command.Extension, 
            Size = command.Size,
            Uploaded = command.Uploaded
        };
        
        // Stays null when AddAttachment reports no change, and that null decides at the end
        // whether the stream is saved.
        IssueActivityStream? stream = null;

        if (issue.AddAttachment(editor, attachment))
        {
            stream = _activityStreams.GetForIssue(command.IssueId);
            stream.AddAttachmentAdded(issue.CreatorId, editor.UserId, command.AttachmentId, command.Name, command.IsThumbnailAvailable);
        }

        // Runs whether or not AddAttachment returned true.
        if (command.Uploaded)
        {
            issue.MarkAttachmentUploaded(attachment.Id);
        }
        
        // The issue is saved on every path and before the stream, both under the same command.
        _issuesRepository.Save(issue, command);

        if (stream != null)
        {
            _activityStreams.Save(stream, command);
        }
    }
}
