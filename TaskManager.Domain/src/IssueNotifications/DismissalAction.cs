/*
 * Flags whether a dismissal is the user's own action, which gates overlaid dismissals.
 */
namespace TaskManager.Domain.IssueNotifications;

public class DismissalAction
{
    public required bool IsOwnAction { get; init; }
}
