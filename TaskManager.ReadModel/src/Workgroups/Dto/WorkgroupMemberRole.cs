/*
 * Member roles. Guest is marked Obsolete, so referencing it triggers a warning.
 */
namespace TaskManager.ReadModel.Workgroups.Dto;

public enum WorkgroupMemberRole
{
    Coworker,
    [Obsolete("Left for backward compatibility")]
    Guest
}
