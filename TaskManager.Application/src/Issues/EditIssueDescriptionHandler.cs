/*
 * Handles a description edit: it loads the issue and the editor's collaborator record. It then
 * either removes the text description, when the command's text is null, empty or whitespace, or
 * sets the text as new text content. Only when the issue reports an actual change does it save the
 * issue and add a description-changed entry to the issue's activity stream, saving both against
 * the same command.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class EditIssueDescriptionHandler : IHandleCommand<EditIssueDescription>
{
    private readonly IIssuesRepository _issuesRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;
    private readonly IIssueActivityStreamRepository _activityStreams;

    public EditIssueDescriptionHandler(IIssuesRepository issuesRepository,
        ICollaboratorsRepository collaboratorsRepository,
        IIssueActivityStreamRepository activityStreams)
    {
        _issuesRepository = issuesRepository;
        _collaboratorsRepository = collaboratorsRepository;
        _activityStreams = activityStreams;
    }

    public void Handle(EditIssueDescription command)
    {
        var issue = _issuesRepository.GetById(command.Id);

        var editor = _collaboratorsRepository.GetByUserId(command.EditorId);
        // Guards against a missing collaborator for the editor's user id before the issue is
        // touched.
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

        bool hasBeenEdited = string.IsNullOrWhiteSpace(command.Description)
                                 ? issue.RemoveTextDescription(editor)
                                 : issue.SetDescription(editor, new TextContent(command.Description));
                             
        // Skipping both saves when the issue reports no change means an unchanged edit produces
        // neither a save nor an activity entry.
        if (hasBeenEdited)
        {
            _issuesRepository.Save(issue, command);
            var activityStream = _activityStreams.GetForIssue(command.Id);
            activityStream.AddDescriptionChanged(command.EditorId);
            _activityStreams.Save(activityStream, command);
        }
    }
}
