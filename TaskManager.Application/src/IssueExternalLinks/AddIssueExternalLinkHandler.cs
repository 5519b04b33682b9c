/*
 * Attaches an external link to an issue for an editor. The editor's collaborator and the issue are
 * loaded first. For a Slack link, the handler also obtains the issue-notifications object for this
 * editor and issue, records that the issue was created from Slack, and saves it. The link is then
 * added to the issue and the issue is saved, and both writes carry the same command.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueNotifications;
using TaskManager.Application.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueExternalLinks;

public class AddIssueExternalLinkHandler : IHandleCommand<AddIssueExternalLink>
{
    public AddIssueExternalLinkHandler(
        IIssuesRepository issues, 
        ICollaboratorsRepository collaborators,
        IIssueNotificationsRepository issueNotifications,
        IProvideIssueNotifications issueNotificationsProvider)
    {
        _issues = issues;
        _collaborators = collaborators;
        _issueNotifications = issueNotifications;
        _issueNotificationsProvider = issueNotificationsProvider;
    }

    public void Handle(AddIssueExternalLink command)
    {
        var collaborator = _collaborators.GetByUserId(command.EditorId);
        var issue = _issues.GetById(command.IssueId);

        // Only Slack links touch notifications; every other link type goes straight to adding the
        // link.
        if (command.LinkType == Domain.Issues.ExternalLinkType.Slack)
        {
            var issueNotifications = _issueNotificationsProvider.ProvideFor(command.EditorId, command.IssueId, issue);
            issueNotifications.IssueCreatedFromSlack();
            _issueNotifications.Save(issueNotifications, command);
        }
        
        issue.AddExternalLink(collaborator, command.LinkType, command.Url, command.ExternalId);
        
        _issues.Save(issue, command);
    }

    private readonly IIssuesRepository _issues;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssueNotificationsRepository _issueNotifications;
    private readonly IProvideIssueNotifications _issueNotificationsProvider;
}
