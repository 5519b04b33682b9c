using Microsoft.EntityFrameworkCore;
using System.Linq;
using TaskManager.Infrastructure.DataAccess.EF;
using TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess
{
    public class MaterializedViewsReadContext : MaterializedViewsContext, IMaterializedViewsReadContext
    {
        public MaterializedViewsReadContext(DbContextOptions options, TaskManager.Application.UserProfile userProfile)
            : base(options, userProfile)
        {
        }

        public IQueryable<TEntity> View<TEntity>() where TEntity : class
        {
            // Interface-typed entities are served through the interface mapping when one exists;
            // any other type falls back to the plain EF set.
            if (this.TryGetInterfaceQueryable(out IQueryable<TEntity> sourceQueryable))
                return sourceQueryable;

            return Set<TEntity>();
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            base.ConfigureConventions(configurationBuilder);

            // The convention is added after the base conventions so every entity in this context
            // avoids the RETURNING clause when saving.
            configurationBuilder.Conventions.Add(_ => new DoNotUseReturningClauseConvention());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // This view configuration is applied before the base model so the base configuration
            // runs after it.
            modelBuilder.ApplyConfiguration(new IssueAttachmentsUploadQueueViewConfiguration());

            base.OnModelCreating(modelBuilder);

            // Interface mappings go last because they need the entity types the base model has
            // already registered.
            this.MapEntitiesInterfaces(modelBuilder);
        }
    }
}
