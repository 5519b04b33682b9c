/*
 * Reports the outcome of a summary recognition as a status plus a summary. The private constructor
 * means values come from the three factories. Only Success carries a summary; the other two leave
 * it default, with null Text.
 */
namespace TaskManager.Infrastructure.Recognition.Issues.Summary;

public readonly record struct SummaryRecognitionResult
{
    public enum SummaryRecognitionStatus 
    {
        /// <summary>
        /// Because this is the first member, it is 0, so a default SummaryRecognitionResult also
        /// reads as NotRecognized.
        /// </summary>
        NotRecognized,
        Recognized,
        RecognitionError
    }

    private SummaryRecognitionResult(SummaryRecognitionStatus status, IssueSummary summary = default)
    {
        Status = status;
        Summary = summary;
    }

    public readonly SummaryRecognitionStatus Status { get; }
    public readonly IssueSummary Summary { get; }

    public static SummaryRecognitionResult NotRecognized()
    {
        return new SummaryRecognitionResult(SummaryRecognitionStatus.NotRecognized);
    }

    public static SummaryRecognitionResult Success(IssueSummary summary)
    {
        return new SummaryRecognitionResult(SummaryRecognitionStatus.Recognized, summary);
    }

    /// <summary>
    /// RecognitionError marks a failed call, which callers can tell apart from input that simply
    /// yielded no summary.
    /// </summary>
    public static SummaryRecognitionResult Error()
    {
        return new SummaryRecognitionResult(SummaryRecognitionStatus.RecognitionError);
    }
}
