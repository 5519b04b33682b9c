/*
 * Declares the membership check a workgroup offers for a given user identifier.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Workgroups {
    public interface IWorkgroup {
        bool IsUserMember(Id<User> userId);
    }
}
