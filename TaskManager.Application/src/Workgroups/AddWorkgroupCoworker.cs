/*
 * First version of the add-coworker command. It carries member details for the shared handler but
 * no virtual flag, which the handler derives from the member id.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.Workgroups
{
    public class AddWorkgroupCoworker : Command, IAddWorkgroupCoworkerCommand
    {
        /// <summary>
        /// Calling this constructor from new code raises an obsolete warning.
        /// </summary>
        [Obsolete]
        public AddWorkgroupCoworker()
        {
        }

        public Id<Workgroup> WorkgroupId { get; set; }
        public Id<User> EditorId { get; set; }
        public Id<User> MemberId { get; set; }
        public string MemberDisplayName { get; set; }
        public string MemberOriginalDisplayName { get; set; }
        public string MemberEmailAddress { get; set; }
        public string MemberAvatarPath { get; set; }
        public string MemberAvatarVariant { get; set; }
    }
}
