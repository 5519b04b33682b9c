/*
 * Checks the local API's EF model against a database the migrator built, using the container from
 * MigratedUserDatabase. One test writes view rows for u1 through the write context in its own
 * scope. It also projects a known language by applying a domain event through its observer and
 * projection writer, then saves. It then runs the read model's query objects on the read context
 * for issue lists, workgroups, contexts, collaborators, the inbox, a project and languages. The
 * other test compares every entity's table and column names in the read context's model with what
 * SQLite reports for the migrated schema.
 */
using Autofac;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Logging.Abstractions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users.Events.UserKnownLanguageSaved;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.Views;
using TaskManager.Local.Api.Infrastructure.Attachments;
using TaskManager.Local.Api.Infrastructure.DataAccess;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Contexts.Views;
using TaskManager.ReadModel.Inbox;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssuesManagementModes.Views;
using TaskManager.ReadModel.Workgroups.Views;
using TaskManager.ReadModel.Contexts;
using TaskManager.ReadModel.Inbox.Queries;
using TaskManager.ReadModel.Issues.Queries;
using TaskManager.ReadModel.Projects;
using TaskManager.ReadModel.Projects.Views;
using TaskManager.ReadModel.Users;
using TaskManager.ReadModel.Users.Views;
using TaskManager.ReadModel.Workgroups;
using Xunit;

namespace TaskManager.Tests.Schema;

/// <summary>
/// On a database that the DB migrator made: the local API's EF model finds every table and column, and rows
/// written through the local API's write context are read back by the read model's queries through the local API's read context,
/// both from the local API's DatabaseModule.
/// </summary>
public class ReadModelOnMigratedDatabaseTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own migrated file, which
    /// Dispose deletes.
    /// </summary>
    private readonly MigratedUserDatabase _db = new();
    private readonly MaterializedViewsReadContext _context;
    private readonly UserProfile _profile;

    public ReadModelOnMigratedDatabaseTests()
    {
        _profile = _db.Profile;
        // The read context comes from the root container and is cast to the concrete type, whose
        // Model the schema test walks.
        _context = (MaterializedViewsReadContext)_db.Container.Resolve<IMaterializedViewsReadContext>();
    }

    [Fact]
    public async Task RowsWrittenThroughTheWriteContext_AreReadBackByEachAreaQuery()
    {
        // Writes happen in a child scope that is disposed before the queries run, so the reads see
        // only what SaveChanges committed.
        using (var scope = _db.Container.BeginLifetimeScope())
        {
            var writeContext = scope.Resolve<MaterializedViewsContext>();
            // The rows are linked by shared ids: i1 has a context, an attachment, a watcher, an
            // order entry, an inbox item and a project, while i2 only sits on a list. w1 has one
            // member and two sections, with s1 as its ActiveSectionId.
            writeContext.AddRange(
                new IssueDetailsView { Id = "i1", OwnerUserId = "u1", CreatorId = "u1", RequesterId = "u1", AssigneeId = "u1",
                    Title = "Issue", State = IssueState.Open, CreatedAt = new DateTime(2026, 1, 1) },
                new IssueDetailsView { Id = "i2", OwnerUserId = "u1", CreatorId = "u1", RequesterId = "u1", AssigneeId = "u1",
                    Title = "Old", State = IssueState.Open, CreatedAt = new DateTime(2026, 1, 1) },
                new IssueListsAssignationsView { IssueId = "i1", OwnerUserId = "u1", ListName = "Today" },
                // In the Advanced mode the retired NewThings list is shown as Today.
                new IssueListsAssignationsView { IssueId = "i2", OwnerUserId = "u1", ListName = "NewThings" },
                new IssueOrderListItemView { Id = "o1", OwnerUserId = "u1", IssueId = "i1", ListName = "Today", SortOrder = 2 },
                new ContextIssuesView { ContextId = "c1", OwnerUserId = "u1", IssueId = "i1" },
                new IssueAttachmentView { Id = 5, OwnerUserId = "u1", IssueId = "i1", Name = "a.png", AuthorUserId = "u2" },
                new IssueWatchersView { ViewId = "iw1", OwnerUserId = "u1", IssueId = "i1", WatcherUserId = "u2" },
                new IssuesManagementModeView { OwnerUserId = "u1", CurrentManagementMode = "Advanced" },
                new WorkgroupView { WorkgroupId = "w1", OwnerUserId = "u1", Name = "Team", ActiveSectionId = "s1" },
                new WorkgroupMemberView { WorkgroupId = "w1", OwnerUserId = "u1", MemberUserId = "u2" },
                new WorkgroupSectionsView { ViewId = "v1", WorkgroupId = "w1", OwnerUserId = "u1", SectionId = "s1", Name = "Active" },
                new WorkgroupSectionsView { ViewId = "v2", WorkgroupId = "w1", OwnerUserId = "u1", SectionId = "s2", Name = "Two", Order = 1 },
                new ContextDetailsView { ContextId = "c1", OwnerUserId = "u1", Name = "Home" },
                new CollaboratorViewItem { CollaboratorId = "k1", UserId = "u2", OwnerUserId = "u1", DisplayName = "Sam", AdditionalEmails = [] },
                new CollaboratorViewItem { CollaboratorId = "k2", UserId = "u3", OwnerUserId = "u1", DisplayName = "Old Pal", IsRemoved = true, AdditionalEmails = [] },
                new InboxItemVNextView { ViewId = "n1", OwnerUserId = "u1", IssueId = "i1", InboxItemId = "b1", Category = "Issue" },
                new ProjectDetailsView { ProjectId = "p1", IssueId = "i1", OwnerUserId = "u1", Title = "Issue" });
            // The known language goes through its observer and the projection writer.
            var views = new UserScopedViewRepository<UsersKnownLanguagesView>(_profile, writeContext, new ViewRepositoryOptions(),
                NullLoggerFactory.Instance);
            // The change source factory and the change tracker are built directly here, because
            // the projection writer needs both for the known-language view.
            var changeSources = new MaterializedViewChangeSourceFactory(_profile);
            var writer = new MaterializedViewProjectionWriter<UsersKnownLanguagesView>(views, new MaterializedViewsChangeTracker(), changeSources);
            // The registry hands the saved-language event, marked with a local origin, to the
            // observer, which writes the row into views through the writer.
            new DomainEventsObserversRegistry([new UsersKnownLanguagesEventsObserver(writer, _profile)])
                .Apply([new UserKnownLanguageSavedV1("u1", "en", new DateTime(2026, 1, 1))], EventOrigin.Local);
            // DetectChanges on the repository runs before SaveChanges, so the projected row is
            // part of what gets saved.
            views.DetectChanges();
            writeContext.SaveChanges();
        }

        // Only Today is asked for, yet i2's row is on NewThings. Both issues coming back in the
        // Today group, keyed here by issue id, shows the Advanced mode mapping at work.
        var today = (await new IssuesGroupedByListQuery("u1", ["Today"]).ExecuteAsync(_context, new AttachmentThumbnailUrlGenerator()))["Today"]
            .ToDictionary(x => x.Data.Id);
        Xunit.Assert.Equal(["i1", "i2"], today.Keys.Order());
        var i1 = today["i1"];
        // i1's sort order 2, its context c1, its attachment (id 5 read back as the string "5") and
        // its watcher u2 must all be joined onto it.
        Xunit.Assert.Equal((2, "c1", "5", "u2"), (i1.SortOrder, Xunit.Assert.Single(i1.Data.Contexts).Id,
            Xunit.Assert.Single(i1.Data.Attachments).Id, Xunit.Assert.Single(i1.Data.Watchers).UserId));
        var workgroup = Xunit.Assert.Single(await new WorkgroupsListQuery().ExecuteAsync(_context));
        Xunit.Assert.Equal("u2", Xunit.Assert.Single(workgroup.Members!).Collaborator.UserId);
        // Only s2 is in SectionsOrder; s1, the workgroup's ActiveSectionId, is not.
        Xunit.Assert.Equal(["s2"], workgroup.SectionsOrder);
        Xunit.Assert.Single(new ContextsListQuery("u1").Execute(_context));
        // A lowercase term finds the one matching collaborator, with a limit of 10 results.
        Xunit.Assert.Single(await new CollaboratorsListQuery("sam", "u1", 10).ExecuteAsync(_context));
        // A removed collaborator is not found by its display name.
        Xunit.Assert.Equal("u2", (await new CollaboratorByDisplayNameQuery("SAM").ExecuteAsync(_context)).UserId);
        Xunit.Assert.Null(await new CollaboratorByDisplayNameQuery("Old Pal").ExecuteAsync(_context));
        Xunit.Assert.Single(await new InboxQuery("u1").ExecuteAsync(_context, new AttachmentThumbnailUrlGenerator()));
        // The project's tree holds a single node, whose issue data is i1 joined through the
        // project's IssueId.
        var project = await new ProjectDetailsQuery("u1", "p1").ExecuteAsync(_context, new AttachmentThumbnailUrlGenerator());
        Xunit.Assert.Equal("Issue", Xunit.Assert.Single(project.Tree).IssueData!.Title);
        // The row projected by the observer earlier is read back with its language "en".
        Xunit.Assert.Equal("en", Xunit.Assert.Single(await new UserKnownLanguagesQuery("u1").ExecuteAsync(_context)).Language);
    }

    [Fact]
    public void ReadContextModel_EveryTableAndColumn_IsInTheSchema()
    {
        // The migrated file is opened directly with the profile's connection string, outside EF.
        using var connection = new SqliteConnection(_profile.ConnectionString);
        connection.Open();
        var missing = new List<string>();
        foreach (var entity in _context.Model.GetEntityTypes())
        {
            var table = entity.GetTableName()!;
            using var command = connection.CreateCommand();
            command.CommandText = "select name from pragma_table_info($table)";
            command.Parameters.AddWithValue("$table", table);
            var columns = new HashSet<string>();
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    columns.Add(reader.GetString(0));
            // Column names are resolved for that exact table and schema, since a property's column
            // name can differ from one store object to another.
            var store = StoreObjectIdentifier.Table(table, entity.GetSchema());
            // Each missing column is collected as table.column, so a single failure lists every
            // gap at once.
            missing.AddRange(entity.GetProperties().Select(x => x.GetColumnName(store)!)
                .Where(x => !columns.Contains(x)).Select(x => $"{table}.{x}"));
        }

        Xunit.Assert.Empty(missing);
    }

    /// <summary>
    /// Disposing the migrated database disposes its container and deletes the file.
    /// </summary>
    public void Dispose() => _db.Dispose();
}
