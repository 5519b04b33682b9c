/*
 * Asks each materialized view repository to detect its own changes: the EF Core model's entity
 * types whose CLR type implements IView are collected once, and for each such type the factory
 * creates an untyped repository and DetectChanges is called on it.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using TaskManager.Common.ReadModel;
using IView = TaskManager.Common.ReadModel.IView;

namespace TaskManager.Infrastructure.Views;

public class MaterializedViewsChangesDetectionService : IDetectMaterializedViewsChanges
{
    private readonly ICreateViewRepository _viewRepositoryFactory;

    /// <summary>
    /// Static, so one list is shared by all instances and every DbContext; once it is set, the
    /// entityTypes argument is ignored.
    /// </summary>
    private static IEnumerable<Type> _viewsTypes;

    public MaterializedViewsChangesDetectionService(ICreateViewRepository viewRepositoryFactory)
    {
        _viewRepositoryFactory = viewRepositoryFactory;
    }

    public void DetectChanges(DbContext context)
    {
        IEnumerable<Type> viewsTypes = GetViewsTypes(context.Model.GetEntityTypes());

        foreach (Type viewType in viewsTypes)
        {
            IViewRepository viewRepo = _viewRepositoryFactory.Create(viewType);
            viewRepo.DetectChanges();
        }
    }

    private IEnumerable<Type> GetViewsTypes(IEnumerable<IEntityType> entityTypes)
    {
        if (_viewsTypes is null)
        {
            var viewsTypes = new List<Type>();

            foreach (IEntityType entityType in entityTypes)
                if (typeof(IView).IsAssignableFrom(entityType.ClrType))
                    viewsTypes.Add(entityType.ClrType);

            Interlocked.Exchange(ref _viewsTypes, viewsTypes);
        }

        return _viewsTypes;
    }
}
