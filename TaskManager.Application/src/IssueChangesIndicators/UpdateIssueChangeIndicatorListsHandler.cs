/*
 * Obsolete handler kept for backward compatibility; its Handle is empty, so an
 * UpdateIssueChangeIndicatorLists command is accepted and changes nothing.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueChangesIndicators;

[Obsolete("Left for backward compatibility")]
public class UpdateIssueChangeIndicatorListsHandler : IHandleCommand<UpdateIssueChangeIndicatorLists>
{
    public UpdateIssueChangeIndicatorListsHandler(UserProfile userScope)
    {
    }

    public void Handle(UpdateIssueChangeIndicatorLists command)
    {
    }
}
