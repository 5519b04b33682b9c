using Microsoft.EntityFrameworkCore;

namespace TaskManager.ReadModel.Inbox;

public partial class InboxMigrationQuery
{
    /// <summary>
    /// Compiled on first use: the user's issue items of the former inbox that are not deleted, one
    /// row per item.
    /// </summary>
    private static Func<DbContext, string, IAsyncEnumerable<IssueBaseInboxModel>> GetCompiledQuery() =>
        _cachedQuery ??= EF.CompileAsyncQuery((DbContext context, string ownerUserId) =>
            context.Set<InboxItemView>()
                .Where(x => x.OwnerUserId == ownerUserId && x.IssueId != null && x.DeletedAt == null)
                .Select(x => new IssueBaseInboxModel { IssueId = x.IssueId, Subcategory = x.Subcategory }));
}
