/*
 * Command data to attach an external link to an issue: the editing user, the URL, the external id,
 * and a link type that the handler checks for Slack.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueExternalLinks;

public class AddIssueExternalLink : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public string Url { get; set; }
    public string ExternalId { get; set; }
    public ExternalLinkType LinkType { get; set; }
}
