/*
 * Second version of the add-coworker command: the same fields as the first, plus MemberIsVirtual,
 * which the handler uses directly.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.Workgroups
{
    public class AddWorkgroupCoworkerV2 : Command, IAddWorkgroupCoworkerCommand
    {
        public Id<Workgroup> WorkgroupId { get; set; }
        public Id<User> EditorId { get; set; }
        public Id<User> MemberId { get; set; }
        public string MemberDisplayName { get; set; }
        public string MemberOriginalDisplayName { get; set; }
        public string MemberEmailAddress { get; set; }
        public string MemberAvatarPath { get; set; }
        public string MemberAvatarVariant { get; set; }
        /// <summary>
        /// Set by the caller; the handler passes it on without any lookup.
        /// </summary>
        public bool MemberIsVirtual { get; set; }
    }
}
