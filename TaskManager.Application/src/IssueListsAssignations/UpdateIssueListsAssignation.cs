/*
 * Obsolete transient command holding an issue id, a set of events and a reversal flag. Its
 * handler's Handle body is empty, so none of these values is acted on.
 */
using System;
using System.Collections.Generic;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueListsAssignations;


[Obsolete()]
public class UpdateIssueListsAssignation : Command, ITransientCommand
{
   public Id<Issue> IssueId { get; set; }
   public IEnumerable<IEvent> Events { get; set; }
   /// <summary>
   /// Set only through the public constructor; the protected constructor leaves it false.
   /// </summary>
   public bool RemoveDuringReversal { get; private set; }

   public UpdateIssueListsAssignation(bool removeDuringReversal) : this()
   {
      this.RemoveDuringReversal = removeDuringReversal;
   }

   protected UpdateIssueListsAssignation()
   {
   }
}

[Obsolete()]
public class UpdateIssueListsAssignationHandler : IHandleCommand<UpdateIssueListsAssignation>
{
   public UpdateIssueListsAssignationHandler()
   {
   }

   public void Handle(UpdateIssueListsAssignation command)
   {
   }
}
