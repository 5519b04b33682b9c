/*
 * Stores a user's ordering of issues within a named issues list. The handler resolves the
 * collaborator and loads that collaborator's list by name. It applies the map of issue ids to sort
 * orders and saves only when the list reports a change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class SetIssuesOrder : Command
{
    public Id<Domain.Users.User> UserId { get; set; }
    public string ListName { get; set; }
    public IDictionary<Id<Domain.Issues.Issue>, int> IssuesSortOrders { get; set; }
}

public class SetIssuesOrderHandler : IHandleCommand<SetIssuesOrder>
{
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IIssuesListRepository _issuesLists;
    
    public SetIssuesOrderHandler(ICollaboratorsRepository collaborators,
                                 IIssuesListRepository issuesLists)
    {
        _collaborators = collaborators;
        _issuesLists = issuesLists;
    }

    public void Handle(SetIssuesOrder command)
    {
        var collaborator = _collaborators.GetByUserId(command.UserId);
        // An unknown user ends the command silently, unlike the checklist handlers, which fail on
        // a missing collaborator.
        if (collaborator == null)
        {
            return;
        }
        
        var issuesList = _issuesLists.GetByName(collaborator, command.ListName);
        // ReadOnlyDictionary wraps the command's dictionary rather than copying it, and a null
        // IssuesSortOrders makes its constructor throw ArgumentNullException.
        if (issuesList.SetIssueOrder(collaborator, new ReadOnlyDictionary<Id<Domain.Issues.Issue>, int>(command.IssuesSortOrders)))
        {
            _issuesLists.Save(issuesList, command);
        }
    }
}
