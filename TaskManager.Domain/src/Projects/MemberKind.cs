/*
 * Distinguishes whether a project member is a single user or a workgroup.
 */
namespace TaskManager.Domain.Projects {
    public enum MemberKind {
        User,
        Workgroup
    }
}
