/*
 * Carries the data for creating a workgroup. The nullable color and section ids may be left null,
 * and the handler then fills them with defaults.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.Workgroups
{
    public class CreateWorkgroup : Command
    {
        public Id<Workgroup> Id {get; set; }
        public string Name { get; set; }
        public Id<User> CreatorUserId { get; set; }
        /// <summary>
        /// Null here means the handler picks a color from the workgroup id.
        /// </summary>
        public string? AvatarColor { get; set; }
        public Id<WorkgroupSection>? ActiveSectionId { get; set; }
        public Id<WorkgroupSection>? CompletedSectionId { get; set; }

        public DateTime? UtcNow { get; set; }
    }
}
