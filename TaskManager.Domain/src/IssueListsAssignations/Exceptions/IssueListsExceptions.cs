/*
 * Three domain exceptions for list-assignation rules, each building its message from the
 * identifier it is given. One derives from InvalidObjectState and covers a requested management
 * mode that is already selected. The other two derive from InvalidOperation and cover moving an
 * issue to new things in simple mode and requiring an issue on the my-issues list.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssueListsAssignations.Exceptions;

public class IssueListsAssignationManagementModeAlreadySelected : InvalidObjectState
{
    public IssueListsAssignationManagementModeAlreadySelected(Id<IssueListsAssignation> listAssignationId) :
        base($"Requested issues management mode already selected for list assignation {listAssignationId}")
    {

    }
}

public class MoveToNewThingsNotAllowedInSimpleMode : InvalidOperation
{
    public MoveToNewThingsNotAllowedInSimpleMode(Id<Issue> issueId) :
        base($"Cannot move issue {issueId} to new things. New things not supported in simple mode.")
    {

    }
}

public class IssueOnMyIssuesListRequired : InvalidOperation
{
    public IssueOnMyIssuesListRequired(Id<Issue> issueId) 
        : base($"Issue on my issues list required, issueId: {issueId}")
    {

    }
}
