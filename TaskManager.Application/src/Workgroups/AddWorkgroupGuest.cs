/*
 * Carries the same member fields as the coworker commands but implements no shared interface, and
 * its handler does no work for it.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups
{
    public class AddWorkgroupGuest : Command
    {
        /// <summary>
        /// Calling this constructor from new code raises an obsolete warning.
        /// </summary>
        [Obsolete("Left for backward compatibility")]
        public AddWorkgroupGuest()
        {}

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
