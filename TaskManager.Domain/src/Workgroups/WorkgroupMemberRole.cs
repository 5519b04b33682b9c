/*
 * Keeps two member roles that are both marked obsolete, so any code referencing either gets an
 * obsolete warning.
 */
using System;

namespace TaskManager.Domain.Workgroups {
    public enum WorkgroupMemberRole {
        [Obsolete("Left for backward compatibility")]
        Coworker,
        
        [Obsolete("Left for backward compatibility")]
        Guest
    }
}
