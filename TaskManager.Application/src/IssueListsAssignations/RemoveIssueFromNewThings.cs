/*
 * Command holding an issue id and a removal time; its handler's Handle body is empty, so
 * dispatching it changes no state.
 */
using System;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueListsAssignations;

public class RemoveIssueFromNewThings : Command
{
   private RemoveIssueFromNewThings() { }

   public Id<Issue> IssueId { get; set; }
   public DateTime RemovedAt { get; set; }
}

public class RemoveIssueFromNewThingsHandler : IHandleCommand<RemoveIssueFromNewThings>
{
   public void Handle(RemoveIssueFromNewThings command)
   {
   }
}
