/*
 * Asks to delete a workgroup on behalf of an editor, carrying a deletion time from the caller.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.Workgroups
{
    public class DeleteWorkgroup : Command
    {
        public Id<Workgroup> Id { get; set; }
        public Id<User> EditorUserId  { get; set; }
        public DateTime DeletedAt  { get; set; }
    }
}
