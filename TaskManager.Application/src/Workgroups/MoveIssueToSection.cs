/*
 * Carries a request to move an issue into a section of a workgroup, with the editor and the time
 * of the move supplied by the caller.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.Workgroups
{
    public class MoveIssueToSection : Command
    {
        public Id<User> EditorUserId { get; set; }
        public Id<Workgroup> WorkgroupId  { get; set; }
        public Id<Issue> IssueId  { get; set; }
        public Id<WorkgroupSection> SectionId { get; set; }
        public DateTime MovedAt { get; set; }
    }
}
