/*
 * Handles clearing both the recording and the transcription descriptions of an issue in one
 * command. Both removals run on the editor's collaborator record, and the issue is saved once,
 * only if either of them reports a change.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class RemoveIssueRecordingDescriptionHandler : IHandleCommand<RemoveIssueRecordingDescription>
{
    private readonly IIssuesRepository _issuesRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;

    public RemoveIssueRecordingDescriptionHandler(IIssuesRepository issuesRepository,
        ICollaboratorsRepository collaboratorsRepository)
    {
        _issuesRepository = issuesRepository;
        _collaboratorsRepository = collaboratorsRepository;
    }

    public void Handle(RemoveIssueRecordingDescription command)
    {
        var issue = _issuesRepository.GetById(command.Id);

        var collaborator = _collaboratorsRepository.GetByUserId(command.EditorId);

        Assert.ArgumentNotNull<ArgumentRequired>(collaborator, "editor");
        // Both results are stored before the check. Calling the two methods inside one ||
        // condition would short-circuit and skip the transcription removal whenever the recording
        // removal returned true.
        var recordingChanged = issue.RemoveRecordingDescription(collaborator);
        var transcriptionChanged = issue.RemoveTranscriptionDescription(collaborator);
        if (recordingChanged || transcriptionChanged)
        {
            _issuesRepository.Save(issue, command);
        }
    }
}
