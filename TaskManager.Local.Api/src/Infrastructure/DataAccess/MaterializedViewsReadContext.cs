/*
 * Read-side EF Core context over the materialized view tables for one user profile, which it hands
 * to MaterializedViewsContext. Queries go through View<TEntity>, which returns an interface-mapped
 * queryable when one exists and the plain entity set otherwise. Model building runs in a fixed
 * order: the upload-queue view, the base model, collaborator and workgroup mappings whose keys
 * pair each id with OwnerUserId plus an owner filter, and lastly the entity interface mapping.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;
using TaskManager.Infrastructure.DataAccess.EF;
using TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;
using TaskManager.ReadModel;
using TaskManager.Infrastructure.EF.ValueConversion;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess
{
    public class MaterializedViewsReadContext : MaterializedViewsContext, IMaterializedViewsReadContext
    {
        public MaterializedViewsReadContext(DbContextOptions options, TaskManager.Application.UserProfile userProfile)
            : base(options, userProfile)
        {
        }

        /// <summary>
        /// When TryGetInterfaceQueryable yields nothing, TEntity must be an entity type in the
        /// model, since Set&lt;TEntity&gt; is used instead.
        /// </summary>
        public IQueryable<TEntity> View<TEntity>() where TEntity : class
        {
            if (this.TryGetInterfaceQueryable(out IQueryable<TEntity> sourceQueryable))
                return sourceQueryable;

            return Set<TEntity>();
        }

        /// <summary>
        /// Exposes the base context's _userId, the same value the collaborator query filter
        /// compares against.
        /// </summary>
        public string OwnerUserId => _userId;

        /// <summary>
        /// Adds the shared ComputedViewMembersInterceptor instance to every configuration of this
        /// context.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.AddInterceptors(ComputedViewMembersInterceptor.Instance);

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            base.ConfigureConventions(configurationBuilder);

            configurationBuilder.Conventions.Add(_ => new DoNotUseReturningClauseConvention());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new IssueAttachmentsUploadQueueViewConfiguration());

            base.OnModelCreating(modelBuilder);

            // Keys carry OwnerUserId by now, so the workgroup's members and sections are joined on it
            // too. The members are read as collaborators from the collaborators' table.
            modelBuilder.Entity<CollaboratorDto>(builder =>
            {
                builder.ToTable("view_collaborators");
                // The same CollaboratorId can appear once per owner, so the key pairs it with
                // OwnerUserId.
                builder.HasKey(x => new { x.CollaboratorId, x.OwnerUserId });
                // One-to-one link to CollaboratorViewItem on the same two columns; both types sit
                // on view_collaborators and so share its rows.
                builder.HasOne<CollaboratorViewItem>().WithOne()
                    .HasForeignKey<CollaboratorDto>(x => new { x.CollaboratorId, x.OwnerUserId });
                builder.Property(x => x.AdditionalEmails).StoreAsJson();
                builder.Property(x => x.DisplayName).HasMaxLength(250);
                // Aliases are a table of their own, so collaborators read here carry none;
                // CollaboratorDto.Query joins them in.
                builder.Ignore(x => x.Alias);
                // EF reads _userId from the context instance running the query, so a context built
                // for user A returns only collaborators whose OwnerUserId is A.
                builder.HasQueryFilter(x => x.OwnerUserId == _userId);
            });
            // Both types read the collaborators' columns, each named as its property is.
            foreach (var entity in new[] { modelBuilder.Entity<CollaboratorDto>().Metadata, modelBuilder.Entity<CollaboratorViewItem>().Metadata })
                foreach (var property in entity.GetProperties())
                    property.SetColumnName(property.Name);
            // Sections are matched on both WorkgroupId and OwnerUserId, so another owner's
            // sections under the same workgroup id are not attached.
            modelBuilder.Entity<WorkgroupView>()
                .HasMany(x => x.Sections).WithOne()
                .HasForeignKey(x => new { x.WorkgroupId, x.OwnerUserId });
            // Membership goes through WorkgroupMemberView; MemberUserId targets the collaborator's
            // UserId, not CollaboratorId, through an alternate key of UserId and OwnerUserId.
            modelBuilder.Entity<WorkgroupView>()
                .HasMany(x => x.Collaborators).WithMany()
                .UsingEntity<WorkgroupMemberView>(
                    member => member.HasOne<CollaboratorDto>().WithMany()
                        .HasForeignKey(x => new { x.MemberUserId, x.OwnerUserId })
                        .HasPrincipalKey(x => new { x.UserId, x.OwnerUserId }),
                    member => member.HasOne<WorkgroupView>().WithMany()
                        .HasForeignKey(x => new { x.WorkgroupId, x.OwnerUserId }));

            // Runs last so the interface mapping sees every entity type configured above.
            this.MapEntitiesInterfaces(modelBuilder);
        }
    }
}
