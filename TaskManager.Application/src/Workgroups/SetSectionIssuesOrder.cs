/*
 * Stores a user-chosen order of issues inside a workgroup section. The handler gets the section's
 * issues list id from the workgroup and loads that list. On first use, it creates the list and
 * registers it with the workgroup. It then sets the order as 1-based positions and saves the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups;

public class SetSectionIssuesOrder: Command
{
	public Id<Workgroup> WorkgroupId { get; set; }
	public Id<WorkgroupSection> SectionId { get; set; }
	public Id<User> EditorUserId { get; set; }
	public IReadOnlyCollection<Id<Issue>> OrderedIssues { get; set; }

	public DateTime SetAt { get; set; }
}

public class SetSectionIssuesOrderHandler : IHandleCommand<SetSectionIssuesOrder>
{
	private readonly IIssuesListRepository _issuesList;
	private readonly ICollaboratorsRepository _collaborators;
	private readonly IWorkgroupsRepository _workgroups;

	public SetSectionIssuesOrderHandler(IIssuesListRepository issuesList, ICollaboratorsRepository collaborators, IWorkgroupsRepository workgroups)
	{
		_issuesList = issuesList;
		_collaborators = collaborators;
		_workgroups = workgroups;
	}

	public void Handle(SetSectionIssuesOrder command)
	{
		var collaborator = _collaborators.GetByUserId(command.EditorUserId);
		var workgroup = _workgroups.GetById(command.WorkgroupId);
	
		var issuesListId = workgroup.GetSectionOrderListId(command.SectionId);
		var issuesList = _issuesList.GetById(issuesListId);

		// first create list if not exists
		if (issuesList is null)
		{
			// The list name combines the section id and workgroup id. The workgroup is saved here
			// because registering the list on a section changes the workgroup itself.
			issuesList = new IssuesList(collaborator, issuesListId, $"s:{command.SectionId}@w:{command.WorkgroupId}");
			workgroup.SetSectionIssuesList(command.EditorUserId, command.SectionId, issuesList, command.SetAt);
			_workgroups.Save(workgroup, command);
		}

		// OrderedIssues [a, b, c] becomes {a:1, b:2, c:3}. ToDictionary throws ArgumentException
		// if an issue id appears twice, and a null OrderedIssues makes Select throw
		// ArgumentNullException.
		issuesList.SetIssueOrder( collaborator, command.OrderedIssues
			.Select((issueId, index) => new{issueId, index} )
			// start numbering with 1 for easier debugging
			.Select(x => new {x.issueId, SortOrder = x.index + 1 })
			.ToDictionary(x => x.issueId, x => x.SortOrder));
		_issuesList.Save(issuesList, command);
	}

}
