/*
 * Turns a speech transcription and an uploaded recording's attachment id into a CreateIssueV2
 * command for the current user. The issue title comes from the first transcription line, cut at
 * its first period. The full formatted transcription and its confidence become the description.
 * With no usable line, a fixed title is used and no description is set.
 */
using System.Linq;
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.Application.Issues;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.ReadModel.Projects;
using TaskManager.Domain.Projects;
using TaskManager.ReadModel.Collaborators;

namespace TaskManager.Client.Api.Speech;

public class IssueCreateCommandBuilder : IBuildIssueCreateCommand
{
    private readonly UserProfile _userProfile;
    private readonly IReadModel _readModel;

    public IssueCreateCommandBuilder(
        UserProfile userProfile,
        IReadModel readModel)
    {
        _userProfile = userProfile;
        _readModel = readModel;
    }

    public string BuildIssueTitle(string transcriptionText)
    {
        var returntext = transcriptionText;
        // Only a period after the first character cuts the text. "Buy milk. Eggs" gives "Buy
        // milk", while ".5 kg flour" keeps the whole line because its period is at index 0.
        // Title.Normalize then runs on the result.
        var index = returntext.IndexOf('.');
        if (index > 0)
        {
            returntext = returntext.Substring(0, index);
        }
        return Title.Normalize(returntext);
    }

    public Task<CreateIssueV2> BuildFromTranscription(
        Transcription transcription,
        long attachmentId)
    {
        var title =
            "Audio note for myself";

        DescriptionTranscription descriptionTranscription = null;

        // A null transcription or null Lines both yield null here, and the whitespace check below
        // treats that like an empty line.
        var transcriptionLine =
            transcription?.Lines?
                .FirstOrDefault();

        if (!string.IsNullOrWhiteSpace(
            transcriptionLine))
        {
            title =
                BuildIssueTitle(
                    transcriptionLine);

            descriptionTranscription =
                new DescriptionTranscription
                {
                    Text =
                        TranscriptionText.Format(
                            transcription),
                    Confidence =
                        transcription.Confidence
                };
        }

        return
        Task.FromResult(
            new CreateIssueV2
            {
                Title =
                    title,
                CreatorId =
                    _userProfile.UserId,
                DescriptionTranscription =
                    descriptionTranscription,
                RecordingAttachmentId =
                    attachmentId
            });
    }
}
