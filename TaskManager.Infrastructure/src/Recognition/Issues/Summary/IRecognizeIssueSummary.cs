/*
 * Declares the contract for turning free text into a SummaryRecognitionResult, given the issue's
 * current parameters, with an overload that takes a cancellation token.
 */
#nullable enable
namespace TaskManager.Infrastructure.Recognition.Issues.Summary;

public interface IRecognizeIssueSummary
{
    public Task<SummaryRecognitionResult> RecognizeSummary(
        string input,
        ExistingIssueParameters existingParameters);

    public Task<SummaryRecognitionResult> RecognizeSummary(
        string input,
        ExistingIssueParameters existingParameters,
        CancellationToken cancellationToken);

    /// <summary>
    /// As a record, it compares by the values of its five properties; DueDate and Reminder are
    /// nullable, so either can be absent.
    /// </summary>
    public record ExistingIssueParameters
    {
        public string Title { get; set; }

        public string AssigneeName { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime? Reminder { get; set; }

        public string ProjectName { get; set; }
    }
}
