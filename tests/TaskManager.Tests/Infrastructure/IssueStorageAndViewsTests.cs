using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Text;
using TaskManager.Common.TimeTokens;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Queue;
using TaskManager.EventSourcing.Store;
using TaskManager.EventSourcing.StreamsSubscriptions;
using TaskManager.Infrastructure.DomainEventsObservers;
using TaskManager.Infrastructure.DomainEventsUpcasting;
using TaskManager.Infrastructure.Events;
using TaskManager.Infrastructure.Repositories;
using TaskManager.Infrastructure.Views;
using TaskManager.Infrastructure.Views.Trackers;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Views;
using Xunit;
using Assert = Xunit.Assert;
using ViewIssueState = TaskManager.ReadModel.Issues.Views.IssueState;

namespace TaskManager.Tests.Infrastructure;

/// <summary>
/// An issue's events go through the program's repository and events stream into SQLite, the issue
/// is rebuilt from them, and the issue details observer writes its view into SQLite through the
/// projection writer and view repository.
/// </summary>
public class IssueStorageAndViewsTests : IDisposable
{
    private static readonly Id<User> OwnerId = new("owner");
    private const string ConnectionString = "Data Source=issue-storage-tests;Mode=Memory;Cache=Shared";
    private readonly SqliteConnection _keepAlive = new(ConnectionString);

    private class IssuesStreamMapper : EventStreamMapper<Issue>
    {
        public IssuesStreamMapper()
        {
            WithStreamTable("Streams");
            WithEventsTable("Events");
            HasName("Issues");
        }
    }

    private class Storage : IDbConnectionFactory, IEnqueueEventFactory, IEnqueueEvent, ICreateEventStreamSubscriptions,
        ICreateIssueRecordingUrl
    {
        public IDbConnection Create() => new SqliteConnection(ConnectionString);
        public IEnqueueEvent Create(IDbTransaction transaction) => this;
        public Task EnqueueAsync(IEvent @event) => Task.CompletedTask;
        public IEventStreamSubscriptions Create(IDbTransaction transaction, Type entityType, IEventsStreamScope streamScope) => new NoOpEventsStreamSubscriptions();
        public IEventStreamSubscriptions Create(IDbTransaction transaction, Type entityType) => new NoOpEventsStreamSubscriptions();
        public string CreateCommentRecordingUrl(string attachmentId, string commentId, string issueCreatorId, string issueId) => null;
        public string CreateDescriptionRecordingUrl(string attachmentId, string issueCreatorId, string issueId) => null;
        public string CreateDescriptionRecordingTemporaryUrl(string attachmentId, string issueCreatorId, string issueId, TimeToken token) => null;
    }

    /// <summary>
    /// The views context of the test: the issue details view in one table, its collections as json.
    /// </summary>
    private class ViewsContext(DbContextOptions options) : DbContext(options), IMaterializedViewsContext
    {
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            var view = modelBuilder.Entity<IssueDetailsView>();
            view.ToTable("view_issue_details").HasKey(x => x.Id);
            view.Property(x => x.Reminders).HasConversion(
                x => JsonConvert.SerializeObject(x),
                x => JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(x));
            view.Property(x => x.ChecklistItems).HasConversion(
                x => JsonConvert.SerializeObject(x),
                x => JsonConvert.DeserializeObject<List<IssueDetailsView.ChecklistItem>>(x));
        }

        public IQueryable<T> Query<T>(Type entityType) where T : class => Set<T>();
        public IQueryable Query(Type entityType) => throw new NotSupportedException();
        public IEnumerable<IView> GetAllViews() => Set<IssueDetailsView>();
        public string GetMappedTable<T>() => Model.FindEntityType(typeof(T))!.GetTableName();
        public void RemoveAllViews() => Set<IssueDetailsView>().RemoveRange(Set<IssueDetailsView>());
    }

    private readonly Storage _storage = new();
    private readonly EventsStream<Issue> _stream;
    private readonly IssuesRepository _issues;

    public IssueStorageAndViewsTests()
    {
        _keepAlive.Open();
        using (var context = NewViewsContext())
        {
            context.Database.EnsureCreated();
        }
        _keepAlive.Execute(
            "create table Streams (StreamId text, StreamName text, TypeDescriptor text, Version int, CommittedVersion int, InitialVersion int);" +
            "create table Events (StreamId text, EventId integer, EventName text, Data text, CommandId integer, StreamUnmutatedVersion int, StreamMutatedVersion int);");

        var mapper = new IssuesStreamMapper();
        var eventsIds = new EventsIdsApplicator();
        var eventsTypes = EventsTypesRegistryBuilder.Build(typeof(Issue).Assembly,
            o => o.EventNameConventions = [new PingDomainEventNamesConvention()]);
        _stream = new EventsStream<Issue>(_storage, EventsSerializer.Instance, EventsSerializer.Instance, mapper, null,
            NullLoggerFactory.Instance, _storage, _storage, eventsIds, eventsTypes, NoopStoredEventsTracker.Instance);
        _issues = new IssuesRepository(_stream, eventsIds, new EventsCorrelationIdApplicator(), mapper,
            new IssueUpcastingService(), NullLoggerFactory.Instance);
    }

    public void Dispose() => _keepAlive.Dispose();

    private static ViewsContext NewViewsContext() =>
        new(new DbContextOptionsBuilder().UseSqlite(ConnectionString).Options);

    private static Collaborator Owner() =>
        CollaboratorBuilder.WithId(new Id<Collaborator>("c-owner"))
            .ForUser(OwnerId)
            .WithDisplayName("Owner", new CollaboratorsNamesRegistry.CollaboratorDisplayName("Owner", "owner", "O"))
            .WithAvatar(null, new AvatarVariant("default"))
            .WithEditor(OwnerId)
            .Build();

    [Fact]
    public async Task StoredIssueEvents_RebuildTheIssue_AndTheObserversWriteItsDetailsView()
    {
        var issue = new Issue(Owner(), new Issue.Requester(OwnerId), new Issue.Assignee(OwnerId), new Id<Issue>("i1"), Title.Create("Buy milk")!);
        _issues.Save(issue, null);

        var stored = _issues.GetById(issue.Id);
        stored.SetTitle(Owner(), "Buy oat milk");
        _issues.Save(stored, null);

        var rebuilt = _issues.GetById(issue.Id);
        Assert.Equal("Buy oat milk", rebuilt.Title);
        Assert.Equal(TaskManager.Domain.Issues.IssueState.Open, rebuilt.State);
        Assert.Equal(2, rebuilt.UnmutatedVersion);

        var profile = new UserProfile(OwnerId, "Owner", "", ConnectionString, "", "", "", DateTime.MaxValue);
        using (var context = NewViewsContext())
        {
            var views = new ViewRepository<IssueDetailsView>(context, new ViewRepositoryOptions(),
                new ViewItemsTracker<IssueDetailsView>(), NullLoggerFactory.Instance);
            var changeSources = new MaterializedViewChangeSourceFactory(profile);
            var writer = new MaterializedViewProjectionWriter<IssueDetailsView>(views, new MaterializedViewsChangeTracker(), changeSources);
            var observers = new DomainEventsObserversRegistry(
                [new IssueDetailsEventsObserver(writer, profile, new StringShortenerService(), changeSources, _storage)]);

            var (_, events, _) = await _stream.GetAll(issue.Id);
            observers.Apply(events, EventOrigin.Local);
            views.DetectChanges();
            context.SaveChanges();
        }

        using (var context = NewViewsContext())
        {
            var view = Assert.Single(context.Set<IssueDetailsView>());
            Assert.Equal("i1", view.Id);
            Assert.Equal("Buy oat milk", view.Title);
            Assert.Equal(ViewIssueState.Open, view.State);
            Assert.Equal(OwnerId.Value, view.AssigneeId);
        }
    }
}
