/*
 * Obsolete batch command mapping issue ids to initial list assignation data. Its handler's Handle
 * body is empty, so the dictionary is accepted and nothing is done with it.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueListsAssignations;

[Obsolete()]
public class SetIssuesBatchInitialListsAssignations : Command
{
   public Dictionary<Id<Issue>, IssueListAssignationData> InitialIssuesListsAssignationData { get; set; }
}

[Obsolete()]
public class SetIssuesBatchInitialListsAssignationsHandler : IHandleCommand<SetIssuesBatchInitialListsAssignations>
{
   public void Handle(SetIssuesBatchInitialListsAssignations command)
   {
   }
}
