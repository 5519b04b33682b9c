/*
 * User-scoped message carrying a summary id, free-form input text and the current values of an
 * issue. All three are set once through the constructor.
 */
namespace TaskManager.Common.Messaging;

public class RequestIssueSummaryMessage : UserScopedMessage
{
    public string SummaryId { get; protected set; }
    public string Input { get; protected set; }
    public ExistingIssueParameters IssueParameters { get; protected set; }

    public RequestIssueSummaryMessage(string userId, string summaryId, string input,
        ExistingIssueParameters issueParameters) : base(userId)
    {
        SummaryId = summaryId;
        Input = input;
        IssueParameters = issueParameters;
    }

    /// <summary>
    /// Every property of this nested record is nullable and init-only, so a caller may supply any
    /// subset of the issue's values.
    /// </summary>
    public record ExistingIssueParameters
    {
        public string? Title { get; init; }
        public string? AssigneeName { get; init; }
        public DateTime? DueDate { get; init; }
        public DateTime? Reminder { get; init; }
        public string? ProjectName { get; init; }
    }
}
