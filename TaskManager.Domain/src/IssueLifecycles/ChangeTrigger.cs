/*
 * Marked obsolete. Lists what triggered a change, with None as the zero default.
 */
using System;

namespace TaskManager.Domain.IssueLifecycles;

[Obsolete]
public enum ChangeTrigger
{
    None = 0,
    User = 1,
    DueDate = 2,
    Automatic = 3,
}
