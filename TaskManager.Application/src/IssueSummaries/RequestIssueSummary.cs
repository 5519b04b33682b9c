using TaskManager.Common;
using TaskManager.Common.Messaging;
using TaskManager.EventSourcing.Commands;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Messaging.Abstractions.Bus;

namespace TaskManager.Application.IssueSummaries;

public class RequestIssueSummary : Command
{
    public Id<IssueSummary> SummaryId { get; set; } = default!;
    public string Input { get; set; } = default!;
    public IssueParameters IssueParameters { get; set; } = default!;
}

/// <summary>
/// Creates the summary in a processing state before any work is requested, so later text, error or
/// not-available commands find an existing entity.
/// </summary>
public class RequestIssueSummaryHandler : IHandleCommand<RequestIssueSummary>
{
    private readonly UserProfile _profile;
    private readonly IIssueSummariesRepository _summaries;
    private readonly IPublishMessage _messages;

    public RequestIssueSummaryHandler(UserProfile profile, IIssueSummariesRepository summaries, IPublishMessage messages)
    {
        _profile = profile;
        _summaries = summaries;
        _messages = messages;
    }

    public void Handle(RequestIssueSummary command)
    {
        // Create an issue summary entity
        var summary = new IssueSummary(command.SummaryId);
        // Marked processing before saving so the persisted state reflects that a summary is
        // pending.
        summary.SetProcessing();
        
        // Persist the issue summary
        _summaries.Save(summary, command);
        
        // Push a message with a request to summarize the issue
        _messages.Publish(new RequestIssueSummaryMessage((string)_profile.UserId, (string)command.SummaryId, command.Input, Map(command.IssueParameters)));
    }

    /// <summary>
    /// Copies the issue parameters field by field into the message's own parameter type; a request
    /// for no existing issue has none and gets empty ones.
    /// </summary>
    private RequestIssueSummaryMessage.ExistingIssueParameters Map(IssueParameters? parameters) => new()
    {
        Title = parameters?.Title,
        AssigneeName = parameters?.AssigneeName,
        ProjectName = parameters?.ProjectName,
        DueDate = parameters?.DueDate,
        Reminder = parameters?.Reminder
    };
}
