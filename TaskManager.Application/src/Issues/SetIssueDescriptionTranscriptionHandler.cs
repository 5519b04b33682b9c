/*
 * Replaces an issue's description with transcribed content. Handle requires the editor to exist
 * and wraps text and confidence as transcription content. It saves the issue only when
 * SetDescription reports a change, and it writes no activity entry.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;
using TaskManager.Application.Collaborators;
using TaskManager.Domain.Collaborators;

namespace TaskManager.Application.Issues;

public class SetIssueDescriptionTranscriptionHandler : IHandleCommand<SetIssueDescriptionTranscription>
{
    private readonly IIssuesRepository _issuesRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;

    public SetIssueDescriptionTranscriptionHandler(IIssuesRepository issuesRepository, ICollaboratorsRepository collaboratorsRepository)
    {
        _issuesRepository = issuesRepository;
        _collaboratorsRepository = collaboratorsRepository;
    }

    public void Handle(SetIssueDescriptionTranscription command)
    {
        var issue = _issuesRepository.GetById(command.Id);
        var editor = _collaboratorsRepository.GetByUserId(command.EditorId);
        Assert.ArgumentNotNull<ArgumentRequired>(editor, "editor");

        // A false result means nothing changed, so the save is skipped.
        if (issue.SetDescription(editor, new TranscriptionContent(command.Text, command.Confidence)))
        {
            _issuesRepository.Save(issue, command);
        }
    }
}
