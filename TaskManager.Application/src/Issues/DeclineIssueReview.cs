/*
 * Command to decline the review of an issue, naming the issue and the editing user.
 */
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DeclineIssueReview : Command
{
    public Id<Domain.Issues.Issue> Id { get; set; }
    public Id<Domain.Users.User> EditorId { get; set; }
}
