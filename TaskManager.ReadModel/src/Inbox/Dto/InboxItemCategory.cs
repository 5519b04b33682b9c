/*
 * Inbox item category strings. Issue is the only one defined.
 */
namespace TaskManager.ReadModel.Inbox.Dto;

public static class InboxItemCategory
{
    public const string Issue = "Issue";
}
