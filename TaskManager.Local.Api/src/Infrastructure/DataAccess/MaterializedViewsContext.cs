/*
 * An Entity Framework Core context holds the local read-model views and keeps each instance scoped
 * to one user. The constructor stores the user id and turns off automatic change detection, so
 * Save calls DetectChanges itself before writing. OnModelCreating applies every view configuration
 * plus the changelog and snapshot entities. It then gives each user-scoped entity a required owner
 * id that is folded into its primary key and filtered against the stored user id. The other
 * methods reach entity sets by runtime type through the context's set cache, to query, list or
 * remove rows.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using TaskManager.Application;
using TaskManager.Client.Api.Common.ApplicationData;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.Commands.ViewsChangelog;
using TaskManager.Infrastructure.EF;
using TaskManager.Infrastructure.Synchronization.StateChanges.Model;
using TaskManager.Infrastructure.Views;
using TaskManager.Infrastructure.Views.Snapshots;
using TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;
using TaskManager.ReadModel.Cycles;
using TaskManager.ReadModel.CycleActivations;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Contexts.Views;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueAssistance;
using TaskManager.ReadModel.IssueSummaries.Views;
using TaskManager.ReadModel.IssuesManagementModes.Views;
using TaskManager.ReadModel.Workgroups.Views;
using TaskManager.ReadModel.WorkgroupContexts.Views;
using TaskManager.ReadModel.WorkgroupsOrders.Views;
using TaskManager.ReadModel.Inbox;
using TaskManager.ReadModel.Projects.Views;
using TaskManager.ReadModel.PersistentNotifications.Views;
using TaskManager.ReadModel.UserEngagement.Views;
using TaskManager.ReadModel.UserEntitlements.Views;
using TaskManager.ReadModel.UserRemovals.Views;
using TaskManager.ReadModel.Users.Views;
using IView = TaskManager.Common.ReadModel.IView;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

public class MaterializedViewsContext :
    DbContext, IMaterializedViewsContext, IMaterializedViewsContextModel
{
    /// <summary>
    /// Property name shared by the model pass, which finds or creates the column, and by the query
    /// filter, which reads it through EF.Property.
    /// </summary>
    private const string _ownerUserIdProperty = nameof(IUserScopedView.OwnerUserId);
    /// <summary>
    /// Read by the query filter through this instance rather than copied into the expression as a
    /// fixed value, so Entity Framework Core uses the current context's user id when the cached
    /// model serves later contexts.
    /// </summary>
    protected readonly string _userId;

    /// <summary>
    /// Closed EF.Property&lt;string&gt;, built once, so the filter can address the owner id even
    /// when it exists only as a shadow property added during model building.
    /// </summary>
    private static readonly MethodInfo _propertyMethod = typeof(EF)
        .GetMethod(nameof(EF.Property), BindingFlags.Public | BindingFlags.Static)!
        .MakeGenericMethod(typeof(string))!;

    /// <summary>
    /// Builds the untyped lambda it =&gt; EF.Property&lt;string&gt;(it, "OwnerUserId") ==
    /// this._userId for a CLR type known only at runtime, which is why expression trees are used
    /// instead of a typed lambda.
    /// </summary>
    private LambdaExpression GetOwnerUserIdRestriction(Type type)
    {
        var parameter = Expression.Parameter(type, "it");
        var propertyCall = Expression.Call(_propertyMethod, parameter,
            Expression.Constant(_ownerUserIdProperty));
        var equalExpression = Expression.MakeBinary(ExpressionType.Equal,
            propertyCall, Expression.Field(Expression.Constant(this),
                nameof(_userId)));

        var filter = Expression.Lambda(equalExpression, parameter);

        return filter;
    }

    public MaterializedViewsContext(
        DbContextOptions options,
        UserProfile userProfile) : base(options)
    {
        // The null-forgiving operator does no check, so a null UserId is stored as is and reaches
        // the query filter unchanged.
        _userId = userProfile.UserId!;

        // Optimise performance. EntityFramework Entity Tracker
        // See https://docs.microsoft.com/en-us/ef/core/querying/tracking#disabling-change-tracking
        ChangeTracker.AutoDetectChangesEnabled = false;
    }

    protected override void ConfigureConventions(
        ModelConfigurationBuilder configurationBuilder)
    {
        base.ConfigureConventions(configurationBuilder);

        // Optimise performance. EntityFramework Entity Tracker
        // See https://learn.microsoft.com/en-us/ef/core/performance/advanced-
        // performance-topics?tabs=with-di%2Cexpression-api-with-constant
        // #removing-the-returning-clause
        configurationBuilder.Conventions
            .Add(_ => new DoNotUseReturningClauseConvention());
    }

    /// <summary>
    /// Each configuration maps one view type. The owner-id pass at the end covers only entity types
    /// present in the model by then.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        #region Common

        modelBuilder
            .ApplyConfiguration(new CollaboratorsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssuesDetailsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new ProjectsDetailsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new ProjectVisibilityViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new CycleDetailsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new CycleActivationsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new ContextDetailsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueOrderListItemViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssuesManagementModeViewConfiguration());
        modelBuilder
            .ApplyConfiguration(
                new CollaboratorPopularityRankViewConfiguration());
        modelBuilder
            .ApplyConfiguration(
                new RequesterPopularityRankViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueReminderNotificationViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueReceivedNotificationViewConfiguration());
        modelBuilder.ApplyConfiguration(
            new CollaboratorConvertedNotificationViewConfiguration());
        modelBuilder.ApplyConfiguration(
            new EmailConfirmationReminderViewConfiguration());
        modelBuilder.ApplyConfiguration(
            new IgnoredIssuesCollaboratorsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new ContextIssuesViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueActivityStreamViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueAttachmentsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueCommentsAttachmentViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueOverdueViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueListsAssignationsViewConfiguration());
        modelBuilder.ApplyConfiguration(
            new IssuesLifecycleMonitorViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new UsersSettingsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new UsersDevicesViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new UsersKnownLanguagesViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new WorkgroupViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new WorkgroupMembersViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new WorkgroupIssuesViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new WorkgroupPopularityRankViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new WorkgroupPinViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueAssigneeInvitationsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(
                new ScheduledUserEngagementNotificationsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new UserEngagementPromptViewConfiguration());
        modelBuilder.ApplyConfiguration(new
            UserEngagementNotificationsSendLogConfiguration());
        modelBuilder
            .ApplyConfiguration(new InboxItemViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new InboxItemVNextViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new UserRemovalRequestsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(
                new UsedAliasViewConfiguration());
        modelBuilder.ApplyConfiguration(new
            UsersAliasesViewConfiguration());
        modelBuilder.ApplyConfiguration(new
            NewActivityBoxItemViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new CommentReactionsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new CommentMentionsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueWatchersViewConfiguration());
        modelBuilder
            .ApplyConfiguration(
                new IssueAssistantConversationViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new WorkgroupSectionsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(
                new WorkgroupSectionIssueAssignationViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueSummaryViewConfiguration());
        modelBuilder
            .ApplyConfiguration(
                new UserEntitlementsViewConfiguration());
        modelBuilder
            .ApplyConfiguration(new IssueExternalLinksViewConfiguration());
        modelBuilder.ApplyConfiguration(new ChangedViewLogItemConfiguration());
        modelBuilder.ApplyConfiguration(new ViewEditorDeviceConfiguration());
        modelBuilder.ApplyConfiguration(new PersistentNotificationsViewConfiguration());
        modelBuilder.ApplyConfiguration(new WorkgroupContextDetailsViewConfiguration());
        modelBuilder.ApplyConfiguration(new WorkgroupContextIssuesViewConfiguration()); 

        #endregion

        // The base call and both builders run before the scoping loop, so the changelog and
        // snapshot entities are already in the model and get the same owner-id handling as the
        // views.
        base.OnModelCreating(modelBuilder);

        // Configure internal changelog and snapshot entities
        MaterializedViewsChangelogEntitiesConfigurationBuilder
            .BuildEntitiesConfiguration(modelBuilder,
                new LocalChangelogTableNameConvention());
        MaterializedViewsSnapshotEntitiesConfigurationBuilder
            .BuildEntitiesConfiguration(modelBuilder,
                new LocalSnapshotTableNameConvention());

        // Entity types that are not user-scoped are left exactly as their configurations defined
        // them.
        foreach (var entity in modelBuilder.Model.GetEntityTypes())
        {
            if (IsUserScopedEntity(entity))
            {
                // An existing OwnerUserId property is reused; otherwise a string shadow property
                // is added. Either way it is made required, because it becomes part of the key.
                var userIdPropertyType = entity.FindProperty(_ownerUserIdProperty)
                    ?? entity.AddProperty(_ownerUserIdProperty, typeof(string));
                userIdPropertyType.IsNullable = false;

                // A keyless entity gets the owner id as its whole primary key, which allows at
                // most one row per user.
                if (!entity.GetKeys().Any())
                {
                    entity.SetPrimaryKey(userIdPropertyType);
                }

                // An entity with only alternate keys and no primary key returns null here and
                // skips the rebuild. A key that lacks the owner id is replaced by one that ends
                // with it, e.g. (IssueId) becomes (IssueId, OwnerUserId), so two users can each
                // hold a row for the same issue.
                var key = entity.FindPrimaryKey();
                if (key != null && !key.Properties
                        .Any(property => property == userIdPropertyType))
                {
                    var propertiesList = key.Properties.ToList();
                    propertiesList.Add(userIdPropertyType);
                    // Annotations are read before RemoveKey and copied onto the new key, so
                    // settings made on the old key by a configuration carry over to the composite
                    // one.
                    var annotations = key.GetAnnotations();
                    entity.RemoveKey(key.Properties);
                    key = entity.SetPrimaryKey(propertiesList);

                    foreach (var annotation in annotations)
                    {
                        key.SetAnnotation(annotation.Name, annotation.Value);
                    }
                }

                // Entity Framework Core accepts query filters only on the root type of a
                // hierarchy, and derived types are filtered through their root.
                if (entity.BaseType == null)
                {
                    // Logic to show data only which user is owner
                    modelBuilder.Entity(entity.ClrType)
                        .HasQueryFilter(GetOwnerUserIdRestriction(entity.ClrType));
                }
            }
        }
    }

    /// <summary>
    /// Decided by CLR type assignability. Changelog and snapshot entries count as user-scoped here
    /// just like views that implement IUserScopedView.
    /// </summary>
    private static bool IsUserScopedEntity(IMutableEntityType entity)
    {
        return typeof(IUserScopedView).IsAssignableFrom(entity.ClrType)
               || typeof(IViewChangelogEntry).IsAssignableFrom(entity.ClrType)
               || typeof(IViewSnapshot).IsAssignableFrom(entity.ClrType);
    }

    /// <summary>
    /// The constructor turns off automatic detection, so without this explicit DetectChanges, edits
    /// to tracked entities would not be written. The flag check skips the call if detection has
    /// been turned back on, because SaveChanges then detects changes itself.
    /// </summary>
    public void Save()
    {
        if (!this.ChangeTracker.AutoDetectChangesEnabled)
        {
            this.ChangeTracker.DetectChanges();
        }

        this.SaveChanges();
    }

    /// <summary>
    /// Example: schema "local" and table "Issues" give "local.Issues", while an empty or whitespace
    /// schema gives just "Issues". T must be mapped, because FindEntityType is dereferenced without
    /// a check.
    /// </summary>
    public string GetMappedTable<T>()
    {
        var entityType = Model.FindEntityType(typeof(T))!;
        var schema = entityType.GetSchema();
        var tableName = entityType.GetTableName();

        return string.IsNullOrWhiteSpace(schema)
            ? tableName!
            : $"{schema}.{tableName}";
    }

    /// <summary>
    /// Walks every entity type in the model, including changelog and snapshot entries, and marks
    /// each loaded row as deleted. Nothing reaches the database until Save runs, and the owner
    /// filter limits the rows to the current user.
    /// </summary>
    public void RemoveAllViews()
    {
        var dependencies = this.GetService<IDbContextDependencies>();
        IDbSetCache dbSetCache = this;

        foreach (var entityType in Model.GetEntityTypes())
        {
            var mutableEntityType = (IMutableEntityType)entityType;

            // The context's internal set cache returns the DbSet for a type that is known only at
            // runtime, the same lookup that Query and GetAllViews use.
            var set = dbSetCache.GetOrAddSet(dependencies.SetSource, mutableEntityType.ClrType);

            var entries = (IEnumerable)set;
            // dynamic lets the generic DbSet<T>.Remove be called without knowing T at compile
            // time. Enumerating entries runs the query, so every row of the set is loaded into the
            // context before it is removed.
            dynamic dynamicSet = set;

            foreach(var entry in entries)
                dynamicSet.Remove(entry);
        }
    }

    public IQueryable<T> Query<T>(Type entityType) where T : class
    {
        // Cast<T> only converts the element type of the query, so T must match or be a base of the
        // mapped type for the results to enumerate.
        return Query(entityType).Cast<T>();
    }

    /// <summary>
    /// Returns the DbSet itself as an untyped IQueryable, so callers still get the owner filter and
    /// can compose further operators before running the query.
    /// </summary>
    public IQueryable Query(Type entityType)
    {
        var dependencies = this.GetService<IDbContextDependencies>();
        IDbSetCache dbSetCache = this;

        var set = dbSetCache.GetOrAddSet(dependencies.SetSource, entityType);

        return (IQueryable)set;
    }

    /// <summary>
    /// Only entity types whose CLR type implements IView are gathered. Each set is loaded in full
    /// with ToList before moving on, so the result holds every view row of the current user in
    /// memory.
    /// </summary>
    public IEnumerable<IView> GetAllViews()
    {
        var all = new List<IView>();
        
        var dependencies = this.GetService<IDbContextDependencies>();
        IDbSetCache dbSetCache = this;

        foreach (var entityType in Model.GetEntityTypes())
        {
            var mutableEntityType = (IMutableEntityType)entityType;

            if (typeof(IView).IsAssignableFrom(mutableEntityType.ClrType))
            {
                var set = dbSetCache.GetOrAddSet(dependencies.SetSource, mutableEntityType.ClrType);
                all.AddRange(((IEnumerable)set).Cast<IView>().ToList());
            }
        }

        return all;
    }

    /// <summary>
    /// Exposes the built model, including the owner-id keys and filters added during model
    /// building.
    /// </summary>
    public IModel GetEntitiesModel()
        => Model;
}
