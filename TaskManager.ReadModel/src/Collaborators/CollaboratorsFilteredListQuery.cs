/*
 * Runs a collaborator list read against the collaborator view joined with user aliases. Each
 * subclass supplies only the Filter predicate, and the base applies it, adds an optional row cap
 * and maps the rows to CollaboratorData.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Contacts;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.ReadModel.Collaborators;

public abstract class CollaboratorsFilteredListQuery : IAsyncQuery<IReadOnlyList<CollaboratorData>>
{
    protected readonly string CurrentUserId;
    private readonly int _maxItemsCount;

    /// <summary>
    /// Must stay an expression that EF Core can translate, because it is applied to the database
    /// query rather than in memory.
    /// </summary>
    protected abstract Expression<Func<CollaboratorDto, bool>> Filter { get; }

    protected CollaboratorsFilteredListQuery(string currentUserId)
    {
        this.CurrentUserId = currentUserId;
    }

    protected CollaboratorsFilteredListQuery(string currentUserId, int maxItemsCount)
    {
        this.CurrentUserId = currentUserId;
        this._maxItemsCount = maxItemsCount;
    }

    public async Task<IReadOnlyList<CollaboratorData>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        var query = CollaboratorDto.Query(
            context.View<CollaboratorViewItem>(), context.View<UsersAliasesView>())
            .Where(this.Filter);

        // Zero, which the one-argument constructor leaves in place, or a negative count means no
        // cap.
        if (this._maxItemsCount > 0)
        {
            query = query.Take(this._maxItemsCount);
        }

        return await query
            .Select(collaborator => CollaboratorDto.Map(collaborator))
            .ToListAsync();
    }
}
