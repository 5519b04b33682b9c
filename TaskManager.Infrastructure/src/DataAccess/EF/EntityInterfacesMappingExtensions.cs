/*
 * Lets Entity Framework queries target an interface instead of a concrete entity. During model
 * building, every interface implemented by a mapped entity type is recorded against those entity
 * types. A later query for an interface unions the sets of all its implementers.
 * MapEntitiesInterfaces must run before TryGetInterfaceQueryable, which throws otherwise, and the
 * static map is filled only once.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;

namespace TaskManager.Infrastructure.DataAccess.EF;

public static class EntityInterfacesMappingExtensions
{
    private static IDictionary<Type, List<Type>> InterfacesToEntityMap;
    private static bool IsInitialized;

    public static void MapEntitiesInterfaces(this DbContext context, ModelBuilder modelBuilder)
    {
        // Only the first call fills the map; later calls keep it unchanged, even when given a
        // different model.
        if (!IsInitialized)
        {
            var interfacesToEntities = new Dictionary<Type, List<Type>>();
            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
            {
                // GetInterfaces also returns inherited interfaces, so an entity is listed under
                // every interface it implements, whether directly or through a base type.
                foreach (var @interface in entityType.ClrType.GetInterfaces())
                {
                    List<Type>? entities = null;
                    if (!interfacesToEntities.TryGetValue(@interface, out entities))
                    {
                        entities = new List<Type>();
                        interfacesToEntities.Add(@interface, entities);
                    }

                    entities.Add(entityType.ClrType);
                }
            }

            InterfacesToEntityMap = interfacesToEntities;
            IsInitialized = true;
        }
    }
    
    public static bool TryGetInterfaceQueryable<TEntity>(this DbContext context, out IQueryable<TEntity> set)
    {
        var dependencies = context.GetService<IDbContextDependencies>();
        var setCache = context as IDbSetCache;

        if (!IsInitialized)
        {
            throw new InvalidOperationException("Entity interfaces map not initialized, call .MapInterfaces() method first");
        }

        set = null;
        // Example: for an interface implemented by entities A and B, the result is A's set cast to
        // the interface, unioned with B's set. With a single implementer, no union is made.
        if (InterfacesToEntityMap.TryGetValue(typeof(TEntity), out List<Type> entityClrTypes))
        {
            var firstEntityClrType = entityClrTypes.First();
            set = (IQueryable<TEntity>)setCache.GetOrAddSet(dependencies.SetSource, firstEntityClrType);

            foreach (var entityType in entityClrTypes.Skip(1))
            {
                set = set.Union((IQueryable<TEntity>)setCache.GetOrAddSet(dependencies.SetSource, entityType));
            }

            return true;
        }
        else
        {
            // An interface that no mapped entity implements gives false, and set stays null.
            return false;
        }
    }
}
