/*
 * Names an issue by Id, plus the editor; its private constructor serves JSON deserialization only.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    public class ConfirmRequesterRejection : Command
    {
        public Id<Issue> Id { get; set; }
        public Id<User> EditorId { get; set; }

        // for JSON deserialization
        private ConfirmRequesterRejection()
        { }
    }
}
