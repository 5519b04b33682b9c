/*
 * String constants Upsert and Delete, used as values for IViewChangelogEntry.ChangeReason.
 */
namespace TaskManager.Infrastructure.Commands.ViewsChangelog;

public static class ChangeReason
{
    public const string UPSERT = "Upsert";

    public const string DELETE = "Delete";
}
