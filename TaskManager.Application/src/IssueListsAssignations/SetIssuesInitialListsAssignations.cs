/*
 * Command mapping issue ids to initial list assignation data, with a handler that does nothing
 * when called, so the supplied data is never applied.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueListsAssignations;

public class SetIssuesInitialListsAssignations : Command
{
   /// <summary>
   /// Only the parameterless constructor is marked obsolete; the command type itself is not.
   /// </summary>
   [Obsolete("Only for backward compatibility")]
   public SetIssuesInitialListsAssignations() { }
   public Dictionary<Id<Issue>, IssueListAssignationData> InitialIssuesListsAssignationData { get; set; }
}

public class SetIssuesInitialListsAssignationsHandler :
   IHandleCommand<SetIssuesInitialListsAssignations>
{
   public void Handle(SetIssuesInitialListsAssignations command)
   {
   }
}
