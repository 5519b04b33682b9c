using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Newtonsoft.Json;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Cycles;
using TaskManager.ReadModel.Inbox;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Queries;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssuesManagementModes.Views;
using TaskManager.ReadModel.IssueSummaries.Views;
using TaskManager.ReadModel.Projects.Views;
using TaskManager.ReadModel.Users.Views;
using TaskManager.ReadModel.WorkgroupContexts.Views;
using TaskManager.ReadModel.Workgroups.Views;
using TaskManager.ReadModel.WorkgroupsOrders.Views;
using Xunit;

namespace TaskManager.Tests.ReadModel;

public class IssuesGroupedByListQueryTests
{
    [Fact]
    public async Task Lists_the_requested_lists_issues_with_their_related_data_from_sqlite()
    {
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        using var context = new ReadContext(connection);
        context.Database.EnsureCreated();

        context.AddRange(
            Issue("i1"), Issue("i2"), Issue("i3"), Issue("i4"),
            new IssueListsAssignationsView { IssueId = "i1", ListName = "Today", ListAttachedAt = new DateTime(2026, 1, 2) },
            new IssueListsAssignationsView { IssueId = "i2", ListName = "Today", ListAttachedAt = new DateTime(2026, 1, 3) },
            new IssueListsAssignationsView { IssueId = "i3", ListName = "Later" },
            new IssueListsAssignationsView { IssueId = "i4", ListName = "NewThings" },
            new IssueOrderListItemView { Id = "o1", IssueId = "i1", ListName = "Today", SortOrder = 2 },
            new IssueOrderListItemView { Id = "o2", IssueId = "i2", ListName = "Today", SortOrder = 1 },
            new IssueOrderListItemView { Id = "o3", IssueId = "i1", ListName = "Later", SortOrder = 7 },
            new ContextIssuesView { ContextId = "c1", IssueId = "i1" },
            new IssueAttachmentView { Id = 5, IssueId = "i1", Name = "a.png", AuthorUserId = "u2" },
            new IssueWatchersView { ViewId = "w1", IssueId = "i1", WatcherUserId = "u2" },
            new IssuesManagementModeView { OwnerUserId = "u1", CurrentManagementMode = "Advanced" });
        context.SaveChanges();

        var result = await new IssuesGroupedByListQuery("u1", ["Today", "Tomorrow"])
            .ExecuteAsync(context, new ThumbnailUrls());

        // With the Advanced mode the retired NewThings list is shown as Today.
        var today = result["Today"].ToDictionary(x => x.Data.Id);
        Assert.Equal(["i1", "i2", "i4"], today.Keys.Order());
        Assert.Empty(result["Tomorrow"]);
        Assert.Equal(2, today["i1"].SortOrder);
        Assert.Equal(1, today["i2"].SortOrder);
        Assert.Equal(0, today["i4"].SortOrder);
        Assert.Equal(new DateTime(2026, 1, 2), today["i1"].AttachedToListAt);
        Assert.Equal(["c1"], today["i1"].Data.Contexts.Select(x => x.Id));
        Assert.Equal("5", Assert.Single(today["i1"].Data.Attachments).Id);
        Assert.Equal("u2", Assert.Single(today["i1"].Data.Watchers).UserId);
        Assert.Empty(today["i2"].Data.Attachments);
    }

    private static IssueDetailsView Issue(string id) => new()
    {
        Id = id, OwnerUserId = "u1", CreatorId = "u1", RequesterId = "u1", AssigneeId = "u1",
        Title = "Issue " + id, State = IssueState.Open, CreatedAt = new DateTime(2026, 1, 1)
    };

    private class ThumbnailUrls : ICreateAttachmentThumbnailUrl
    {
        public string CreateThumbnailUrl(string attachmentId, string issueCreatorId, string issueId) => $"thumb/{issueId}/{attachmentId}";
    }

    /// <summary>
    /// Maps only the views the query reads; collections and dictionaries are stored as JSON text.
    /// </summary>
    internal class ReadContext(SqliteConnection connection) : DbContext, IMaterializedViewsReadContext
    {
        private static readonly Dictionary<Type, string[]> Keys = new()
        {
            [typeof(IssueDetailsView)] = ["Id"],
            [typeof(IssueListsAssignationsView)] = ["IssueId"],
            [typeof(IssueActivityStreamView)] = ["ViewId"],
            [typeof(NewActivityBoxItemView)] = ["NotificationId"],
            [typeof(IssueAttachmentView)] = ["Id"],
            [typeof(IssueCommentsAttachmentView)] = ["Id"],
            [typeof(IssueAttachmentsUploadQueueView)] = ["AttachmentId"],
            [typeof(IssueAssigneeInvitationsView)] = ["Id"],
            [typeof(CycleDetailsView)] = ["Id"],
            [typeof(IssueOrderListItemView)] = ["Id"],
            [typeof(IssueReceivedNotificationView)] = ["Id"],
            [typeof(ProjectDetailsView)] = ["ProjectId", "IssueId"],
            [typeof(IssueSummaryView)] = ["SummaryId"],
            [typeof(IssueExternalLinksView)] = ["Id"],
            [typeof(ContextIssuesView)] = ["ContextId", "IssueId"],
            [typeof(WorkgroupContextIssuesView)] = ["WorkgroupContextId", "IssueId"],
            [typeof(CommentReactionsView)] = ["ViewId"],
            [typeof(CommentMentionsView)] = ["ViewId"],
            [typeof(IssueWatchersView)] = ["ViewId"],
            [typeof(IssuesManagementModeView)] = ["OwnerUserId"],
            [typeof(CollaboratorViewItem)] = ["CollaboratorId"],
            [typeof(UsersAliasesView)] = ["ViewId"],
            [typeof(WorkgroupView)] = ["WorkgroupId"],
            [typeof(WorkgroupMemberView)] = ["WorkgroupId", "MemberUserId"],
            [typeof(WorkgroupSectionsView)] = ["WorkgroupId", "SectionId"],
            [typeof(WorkgroupPinView)] = ["WorkgroupId"],
        };

        public IQueryable<TEntity> View<TEntity>() where TEntity : class => Set<TEntity>();

        protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseSqlite(connection);

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var (type, key) in Keys)
            {
                var entity = modelBuilder.Entity(type);
                entity.HasKey(key);
                foreach (var property in type.GetProperties().Where(p => p.CanWrite && IsJson(p.PropertyType)))
                {
                    entity.Property(property.PropertyType, property.Name)
                        .HasConversion(typeof(JsonConverter<>).MakeGenericType(property.PropertyType));
                }
            }
        }

        private static bool IsJson(Type type) =>
            type != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(type);
    }

    private class JsonConverter<T>() : ValueConverter<T, string>(
        value => JsonConvert.SerializeObject(value, Settings),
        text => JsonConvert.DeserializeObject<T>(text, Settings)!)
    {
        private static readonly JsonSerializerSettings Settings = new() { TypeNameHandling = TypeNameHandling.Auto };
    }
}
