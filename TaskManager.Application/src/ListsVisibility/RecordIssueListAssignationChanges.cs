/*
 * Declares a transient command that carries list-assignation changes for one issue and is flagged
 * for removal during reversal, together with its command handler.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.ListsVisibility
{
    public class RecordIssueListAssignationChanges : Command, ITransientCommand
    {
        public Id<Issue> IssueId { get; set; }
        public IEnumerable<IssueListsAssignationChange> ListsAssignationChanges { get; set; }

        [Obsolete]
        protected RecordIssueListAssignationChanges() 
        {
            // This protected parameterless constructor is the only constructor, so every instance
            // has RemoveDuringReversal set to true, and the private setter keeps outside code from
            // changing it.
            this.RemoveDuringReversal = true;
        }

        public bool RemoveDuringReversal { get; private set; }
    }

    public class RecordIssueListAssignationChangesHandler : IHandleCommand<RecordIssueListAssignationChanges>
    {
        public RecordIssueListAssignationChangesHandler()            
        {                        
        }

        public void Handle(RecordIssueListAssignationChanges command)
        {
        }
    }
}
