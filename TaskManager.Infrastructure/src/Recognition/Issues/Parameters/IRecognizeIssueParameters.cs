/*
 * Declares the contract for extracting issue parameters from lines of text or from an image
 * stream, each call tied to an issue id and returning a ParametersRecognitionResult
 * asynchronously. Overloads let a caller leave out the field selection, the cancellation token or
 * both. The image variant also takes the MIME type and language of its input.
 */
#nullable enable
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Infrastructure.Recognition.Issues.Parameters;

public interface IRecognizeIssueParameters
{
    public Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines);

    public Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines,
        RecognitionFields fields);

    public Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines,
        CancellationToken cancellationToken);

    public Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines,
        RecognitionFields fields, CancellationToken cancellationToken);

    public Task<ParametersRecognitionResult> RecognizeParametersFromImage(Id<Issue> issueId, Stream imageStream,
        string mime, string language, CancellationToken cancellationToken);

    public class RecognitionFields
    {
        /// <summary>
        /// Every flag is set to true; because all properties are init-only, callers cannot alter
        /// this one shared instance.
        /// </summary>
        public static readonly RecognitionFields All =
            new() { Title = true, Emoji = true, Description = true, AssigneeId = true, Deadline = true,
                Reminder = true, ProjectId = true };

        /// <summary>
        /// Being required, Title must be assigned in any object initializer, even if only to false.
        /// </summary>
        public required bool Title { get; init; } // Is mandatory
        public bool Emoji { get; init; }
        public bool Description { get; init; }
        public bool AssigneeId { get; init; }
        public bool Deadline { get; init; }
        public bool Reminder { get; init; }
        public bool ProjectId { get; init; }
    }
}
