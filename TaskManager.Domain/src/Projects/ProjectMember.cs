/*
 * Identifies a project participant by a string id plus a kind, so a user and a workgroup that
 * share an id string stay distinct.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Domain.Projects
{
    public record ProjectMember(string MemberId, MemberKind Kind)
    {
        public static ProjectMember ForUser(Id<User> userid) => new((string)userid, MemberKind.User);
        public static ProjectMember ForWorkgroup(Id<Workgroup> workgroupId) => new((string)workgroupId, MemberKind.Workgroup);

        public override int GetHashCode()
        {
            return HashCode.Combine(MemberId, Kind);
        }
    }
}
