/*
 * Declares a disposable EF Core style context for materialized views. It offers typed DbSet access
 * and queries by runtime Type, either typed or untyped. Entity Add, Attach, Update, Remove and
 * Entry calls return change tracking entries. It can also look up the table mapped for a type,
 * list every view, and remove all views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;

namespace TaskManager.Infrastructure.Views;

public interface IMaterializedViewsContext : IDisposable
{
    DbSet<TEntity> Set<TEntity>() where TEntity : class;
    IQueryable<T> Query<T>(Type entityType) where T : class;
    IQueryable Query(Type entityType);
    IEnumerable<IView> GetAllViews();
    Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry Add(object entity);
    Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry Attach(object entity);
    Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry<TEntity> Entry<TEntity>(TEntity entity) where TEntity : class;
    Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry Update(object entity);
    Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry Remove(object entity);
    string GetMappedTable<T>();
    void RemoveAllViews();
}
