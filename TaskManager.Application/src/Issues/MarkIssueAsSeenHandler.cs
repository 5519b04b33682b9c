/*
 * Obsolete handler for MarkIssueAsSeen whose Handle is empty, so dispatching that command changes
 * no issue, activity or project data.
 */
using System;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueActivities;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class MarkIssueAsSeenHandler : IHandleCommand<MarkIssueAsSeen>
{
    [Obsolete]
    public void Handle(MarkIssueAsSeen command)
    {
    }
}
