/*
 * Command naming an issue and its editor; the private constructor blocks construction outside the
 * class.
 */
namespace TaskManager.Application.Issues;

using TaskManager.Common;
using EventSourcing.Commands;
using Domain.Issues;
using Domain.Users;

public class RejectIssue : Command
{
    private RejectIssue() { }

    public Id<Issue> Id { get; set; }

    public Id<User> EditorId { get; set; }
}
