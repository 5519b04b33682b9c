using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autofac;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using TaskManager.Application;
using TaskManager.Application.Collaborators;
using TaskManager.Application.Contexts;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssueListsAssignations;
using TaskManager.Application.IssueNotifications;
using TaskManager.Application.Issues;
using TaskManager.Application.IssuesManagementModes;
using TaskManager.Application.IssueSummaries;
using TaskManager.Application.Projects;
using TaskManager.Application.Users;
using TaskManager.Application.WorkgroupContexts;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Domain;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Comments;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Tests.Application;

/// <summary>
/// Joins the application's handlers and services as the local API's DI modules do, over
/// repositories that keep each entity's events in memory and rebuild the entity from them on read.
/// Commands go through the program's CommandsBus; the queue runs each one at once.
/// </summary>
public sealed class ApplicationHarness : IDisposable
{
    public static readonly Id<User> OwnerId = new("owner");

    private readonly IContainer _container;

    public ApplicationHarness()
    {
        var builder = new ContainerBuilder();
        var application = typeof(CreateIssueHandler).Assembly;

        builder.RegisterAssemblyTypes(application).PublicOnly()
            .Where(x => x.IsAssignableTo<IValidateCommand>()).AsImplementedInterfaces();
        builder.RegisterAssemblyTypes(application).PublicOnly()
            .Where(x => x.IsAssignableTo<IHandleCommand>()).AsImplementedInterfaces();

        builder.RegisterType<IssueCollaboratorsService>().AsSelf();
        builder.RegisterType<IssueLifecycleProvider>().AsImplementedInterfaces();
        builder.RegisterType<IssueListsAssignationProvider>().AsImplementedInterfaces();
        builder.RegisterType<IssueNotificationsProvider>().AsImplementedInterfaces();
        builder.RegisterType<IssueResolvingService>().As<IResolveIssue>();
        builder.RegisterType<ReopenIssueService>().As<IReopenIssue>();
        builder.RegisterType<IssueListsAssignationService>().AsSelf();
        builder.RegisterType<VirtualUsersService>().AsSelf();
        builder.RegisterType<MoveIssueToNextLifecycleStageService>().AsImplementedInterfaces();
        builder.RegisterType<PropagateProjectIssueLocksService>().As<IPropagateProjectIssueLocks>();
        builder.RegisterType<ProjectIssueDataSynchronizationService>().As<ISynchronizeProjectIssueData>();
        builder.RegisterType<DetachIssueFromWorkgroupContextsService>().As<IDetachIssueFromWorkgroupContextsService>();
        builder.RegisterType<TaskManager.Domain.Issues.Services.DelegateIssueService>().AsImplementedInterfaces();

        builder.RegisterType<ShortNameBuilderService>().AsImplementedInterfaces();
        builder.RegisterType<AvatarVariantSelector>().AsImplementedInterfaces();
        builder.RegisterType<UserLocalTimeService>().AsImplementedInterfaces();
        builder.RegisterInstance(new Aliases()).AsImplementedInterfaces();
        builder.RegisterInstance(new Ids()).AsSelf().AsImplementedInterfaces();
        builder.RegisterInstance(new UserProfile(OwnerId, "Owner", "", "", "", "", "", DateTime.MaxValue)).AsSelf();
        builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();

        var events = new EventsStore();
        builder.RegisterInstance(events).AsSelf();
        foreach (var repository in typeof(ApplicationHarness).GetNestedTypes(BindingFlags.NonPublic)
                     .Where(x => x.Name.EndsWith("Repository")))
        {
            builder.RegisterType(repository).AsImplementedInterfaces().SingleInstance();
        }

        builder.RegisterType<Roles>().As<IUserRolesRepository>();
        builder.RegisterType<WorkgroupIssues>().As<IWorkgroupIssuesSelector>();
        builder.RegisterType<ExecutingQueue>().As<IEnqueueCommand>();
        builder.Register(c => new Factories(c.Resolve<ILifetimeScope>())).AsImplementedInterfaces();
        builder.RegisterType<CommandsBus>().As<ICommandsBus>();

        _container = builder.Build();

        var owner = CollaboratorBuilder.WithId(new Ids().GenerateFor(OwnerId))
            .ForUser(OwnerId)
            .WithDisplayName("Owner", new CollaboratorsNamesRegistry.CollaboratorDisplayName("Owner", "owner", "O"))
            .WithAvatar(null, new AvatarVariant("default"))
            .WithEditor(OwnerId)
            .Build();
        events.Save(owner, owner.Id.Value);

        // As the profile initialization does for a new user.
        Send(new SetInitialIssuesManagementMode { UserId = OwnerId, ManagementMode = ManagementMode.Simple });
    }

    public void Send<TCommand>(TCommand command) where TCommand : ICommand =>
        _container.Resolve<ICommandsBus>().SendAsync(command, new Source()).GetAwaiter().GetResult();

    public T Resolve<T>() => _container.Resolve<T>();

    public void Dispose() => _container.Dispose();

    private class Source : ICommandSource
    {
        public string SourceId => "tests";
        public DeviceId DeviceId => DeviceId.Unknown;
    }

    /// <summary>
    /// The commands queue: validates and handles each command as soon as it is queued.
    /// </summary>
    private class ExecutingQueue(ICreateCommandHandler handlers, ICreateCommandValidators validators) : IEnqueueCommand
    {
        public Task<string> EnqueueCommand(ICommand command)
        {
            dynamic handler = handlers.Create(command.GetType());
            handler.Handle((dynamic)command);
            return Task.FromResult(command.CommandId.ToString());
        }
    }

    private class Factories(ILifetimeScope scope) : ICreateCommandHandler, ICreateCommandValidators
    {
        public IHandleCommand Create(Type commandType) =>
            (IHandleCommand)scope.Resolve(typeof(IHandleCommand<>).MakeGenericType(commandType));

        IEnumerable<IValidateCommand> ICreateCommandValidators.Create(Type commandType) =>
            ((System.Collections.IEnumerable)scope.Resolve(typeof(IEnumerable<>).MakeGenericType(
                typeof(IValidateCommand<>).MakeGenericType(commandType)))).Cast<IValidateCommand>();
    }

    /// <summary>
    /// Keeps the events of every saved entity and rebuilds the entity from them on each read.
    /// </summary>
    public class EventsStore
    {
        private readonly Dictionary<(Type, string), List<IEvent>> _streams = new();
        private readonly ConditionalWeakTable<object, StrongBox<int>> _saved = new();

        public void Save(IEventSourcedEntity entity, string id)
        {
            var key = (entity.GetType(), id);
            if (!_streams.TryGetValue(key, out var stream))
                _streams[key] = stream = new List<IEvent>();
            var saved = _saved.GetOrCreateValue(entity);
            stream.AddRange(entity.MutatingEvents.Skip(saved.Value));
            saved.Value = entity.MutatingEvents.Count();
        }

        public T? Load<T>(string id) where T : class
        {
            var stream = _streams.FirstOrDefault(x => x.Key.Item2 == id && typeof(T).IsAssignableFrom(x.Key.Item1));
            return stream.Value is { Count: > 0 }
                ? (T)Activator.CreateInstance(stream.Key.Item1, stream.Value, stream.Value.Count)!
                : null;
        }

        public IEnumerable<T> All<T>() where T : class =>
            _streams.Keys.Where(x => typeof(T).IsAssignableFrom(x.Item1)).Select(x => Load<T>(x.Item2)!).ToList();
    }

    private class Repository<T>(EventsStore events) : IEventSourcedEntityRepository<T>
        where T : class, IEventSourcedEntity<T>
    {
        protected EventsStore Events => events;
        public T GetById(Id<T> id) => events.Load<T>(id.Value)!;
        public IEventSourcedEntity GetById(IIdentityEntity id) => events.Load<T>(id.Value)!;
        public void Save(T entity, ICommand command) => events.Save(entity, entity.Id.Value);
        public IEnumerable<T> GetAll() => events.All<T>();
    }

    private class IssuesRepository(EventsStore e) : Repository<Issue>(e), IIssuesRepository;
    private class WorkgroupsRepository(EventsStore e) : Repository<Workgroup>(e), IWorkgroupsRepository;
    private class ContextsRepository(EventsStore e) : Repository<Context>(e), IContextsRepository;
    private class CyclesRepository(EventsStore e) : Repository<Cycle>(e), ICyclesRepository;
    private class ProjectsRepository(EventsStore e) : Repository<Project>(e), IProjectsRepository;
    private class IssueSummariesRepository(EventsStore e) : Repository<IssueSummary>(e), IIssueSummariesRepository;
    private class AssigneeInvitationsRepository(EventsStore e) : Repository<IssueAssigneeInvitation>(e), IIssueAssigneeInvitationRepository;

    private class UsersRepository(EventsStore e) : Repository<User>(e), IUsersRepository
    {
        public User? GetByAccountId(long accountId) => null;
    }

    private class WorkgroupContextsRepository(EventsStore e) : Repository<WorkgroupContext>(e), IWorkgroupContextsRepository
    {
        public IEnumerable<WorkgroupContext> GetByWorkgroupId(Id<Workgroup> workgroupId) =>
            GetAll().Where(x => x.WorkgroupId == workgroupId);
    }

    private class IssueLifecyclesRepository(EventsStore e, Ids ids) : Repository<IssueLifecycle>(e), IIssueLifecyclesRepository
    {
        public IssueLifecycle GetForIssue(Id<User> ownerUserId, Id<Issue> issueId) => GetById(ids.GenerateForIssue(ownerUserId, issueId));
    }

    private class IssueListsAssignationRepository(EventsStore e, Ids ids) : Repository<IssueListsAssignation>(e), IIssueListsAssignationRepository
    {
        public IssueListsAssignation GetForIssue(Id<User> userId, Id<Issue> issueId) =>
            GetById(((IGenerateIssueListsAssignationId)ids).GenerateForIssue(userId, issueId));
    }

    private class IssueNotificationsRepository(EventsStore e, Ids ids) : Repository<IssueNotifications>(e), IIssueNotificationsRepository
    {
        public IssueNotifications GetForIssue(Id<User> userId, Id<Issue> issueId) =>
            GetById(((IGenerateIssueNotificationsId)ids).GenerateForIssue(userId, issueId));
    }

    private class IssuesManagementModesRepository(EventsStore e, Ids ids) : Repository<IssuesManagementMode>(e), IIssuesManagementModesRepository
    {
        public IssuesManagementMode GetByUserId(Id<User> userId) => GetById(ids.GenerateForUser(userId));
    }

    private class IssueActivityStreamRepository(EventsStore e, Ids ids) : Repository<IssueActivityStream>(e), IIssueActivityStreamRepository
    {
        public IssueActivityStream GetForIssue(Id<Issue> issueId)
        {
            var id = ids.GenerateForIssue(issueId);
            return GetById(id) ?? new IssueActivityStream(id, issueId);
        }
    }

    private class IssueHelpRequestsRepository(EventsStore e, Ids ids) : Repository<IssueHelpRequests>(e), IIssueHelpRequestsRepository
    {
        public IssueHelpRequests GetForIssue(Id<Issue> issueId)
        {
            var id = ((IGenerateIssueHelpRequestId)ids).GenerateForIssue(issueId);
            return GetById(id) ?? new IssueHelpRequests(id, issueId);
        }

        public IssueHelpRequests GetForIssue(System.Data.IDbTransaction dbTransaction, Id<Issue> issueId) => GetForIssue(issueId);
    }

    private class IssuesListRepository(EventsStore e) : Repository<IssuesList>(e), IIssuesListRepository
    {
        public IssuesList GetByName(Collaborator collaborator, string name) =>
            GetById(new Id<IssuesList>(name)) ?? new IssuesList(collaborator, new Id<IssuesList>(name), name);
    }

    private class CollaboratorsRepository(EventsStore events, Ids ids) : ICollaboratorsRepository
    {
        public IEnumerable<Collaborator> GetAll() => events.All<Collaborator>();
        public Collaborator GetByUserId(Id<User> userid) => events.Load<Collaborator>(ids.GenerateFor(userid).Value)!;
        public Collaborator GetByCollaboratorId(Id<Collaborator> collaboratorId) => events.Load<Collaborator>(collaboratorId.Value)!;
        public void Save(Collaborator collaborator, ICommand command) => events.Save(collaborator, collaborator.Id.Value);
    }

    private class CollaboratorsNamesRegistriesRepository(EventsStore events, Ids ids) : ICollaboratorsNamesRegistriesRepository
    {
        public CollaboratorsNamesRegistry GetForUser(Id<User> userId)
        {
            var id = ((IGenerateCollaboratorsNamesRegistryId)ids).GenerateForUser(userId);
            return events.Load<CollaboratorsNamesRegistry>(id.Value) ?? new CollaboratorsNamesRegistry(id);
        }

        public void Save(CollaboratorsNamesRegistry registry, ICommand command) => events.Save(registry, registry.Id.Value);
    }

    /// <summary>
    /// Ids derived from what they belong to, so a lookup finds what was saved under the same parts.
    /// </summary>
    private class Ids : IGenerateCycleId, IGenerateContextId, IGenerateWorkgroupContextId, IGenerateIssueAssigneeInvitationId,
        IGenerateCommentId, IGenerateWorkgroupSectionId, IGenerateIssueLifecycleId, IGenerateIssueListsAssignationId,
        IGenerateIssueNotificationsId, IGenerateIssuesManagementModeId, IGenerateIssueActivityStreamId,
        IGenerateCollaboratorsNamesRegistryId, IGenerateIssueHelpRequestId, IGenerateCollaboratorId
    {
        private int _next;
        private string Next() => (++_next).ToString();

        Id<Cycle> IGenerateCycleId.GenerateNext() => new(Next());
        Id<Context> IGenerateContextId.GenerateNext() => new(Next());
        Id<WorkgroupContext> IGenerateWorkgroupContextId.GenerateNext() => new(Next());
        Id<IssueAssigneeInvitation> IGenerateIssueAssigneeInvitationId.GenerateNext() => new(Next());
        Id<Comment> IGenerateCommentId.GenerateNext() => new(Next());
        Id<WorkgroupSection> IGenerateWorkgroupSectionId.GenerateNext() => new(Next());
        public Id<IssueLifecycle> GenerateForIssue(Id<User> ownerUserId, Id<Issue> issue) => new($"lifecycle:{ownerUserId}:{issue}");
        Id<IssueListsAssignation> IGenerateIssueListsAssignationId.GenerateForIssue(Id<User> userId, Id<Issue> issueId) => new($"lists:{userId}:{issueId}");
        Id<IssueNotifications> IGenerateIssueNotificationsId.GenerateForIssue(Id<User> ownerUserId, Id<Issue> issue) => new($"notifications:{ownerUserId}:{issue}");
        public Id<IssuesManagementMode> GenerateForUser(Id<User> user) => new($"mode:{user}");
        public Id<IssueActivityStream> GenerateForIssue(Id<Issue> issue) => new($"activities:{issue}");
        Id<CollaboratorsNamesRegistry> IGenerateCollaboratorsNamesRegistryId.GenerateForUser(Id<User> ownerUserId) => new($"names:{ownerUserId}");
        Id<IssueHelpRequests> IGenerateIssueHelpRequestId.GenerateForIssue(Id<Issue> issue) => new($"help:{issue}");
        public Id<Collaborator> GenerateFor(Id<User> userId) => new($"collaborator:{userId}");
    }

    private class Aliases : IBuildCollaboratorAlias, TaskManager.Common.Text.IAsciiFolding
    {
        public string FromDisplayName(string displayName) => displayName.ToLowerInvariant();
        public string FoldToAscii(string text) => text;
    }

    /// <summary>
    /// The permissions the read model grants: the requester and the accepted assignee collaborate
    /// on an issue, and an unused issue id may be created by anyone.
    /// </summary>
    private class Roles(IIssuesRepository issues, IWorkgroupsRepository workgroups) : IUserRolesRepository
    {
        private Role? For(Id<User> userId, Id<Issue> issueId, bool requesterOnly = false)
        {
            var issue = issues.GetById(issueId);
            return issue != null && (issue.RequesterId == userId || (!requesterOnly && issue.AssigneeId == userId))
                ? new Role(userId)
                : null;
        }

        public ICanCommentIssue GetIssueCommentator(Id<User> userId, Id<Issue> issueId) => For(userId, issueId)!;
        public ICanManageIssueDelegation GetIssueDelegationManager(Id<User> userId, Id<Issue> issueId) => For(userId, issueId, true)!;
        public ICanManageWorkgroupMembers GetWorkgroupMembersManager(Id<User> userId, Id<Workgroup> workgroupId) =>
            workgroups.GetById(workgroupId)?.IsUserMember(userId) == true ? new Member(userId, workgroupId) : null!;
        public ICreateIssue GetIssueCreatorRole(Id<User> userId, Id<Issue> issueId) => issues.GetById(issueId) == null ? new Role(userId) : null!;
        public ICanPingCollaborators GetIssuePingsSender(Id<User> userId, Id<Issue> issueId) => For(userId, issueId)!;
        public ICanEditIssue GetIssueEditor(Id<User> userId, Id<Issue> issueId) => For(userId, issueId)!;
        public ICanManageIssueCycle GetIssueCycleManager(Id<User> userId, Id<Issue> issueId) => For(userId, issueId, true)!;
        public IAmIssueRequester GetIssueRequester(Id<User> userId, Id<Issue> issueId) => For(userId, issueId, true)!;
        public IAmIssueAssignee GetIssueAssignee(Id<User> userId, Id<Issue> issueId) => For(userId, issueId)!;
        public IAmIssueCollaborator GetIssueCollaborator(Id<User> userId, Id<Issue> issueId) => For(userId, issueId)!;
        public ICanChangeHelpRequest GetHelpRequestEditor(Id<User> userId, Id<Issue> issueId) => For(userId, issueId)!;
        public ICanManageIssueWatchers GetIssueWatchersManager(Id<User> userId, Id<Issue> issueId) => For(userId, issueId)!;
    }

    private class Member(Id<User> userId, Id<Workgroup> workgroupId) : ICanManageWorkgroupMembers
    {
        public Id<User> UserId { get; } = userId;
        public Id<Workgroup> WorkgroupId { get; } = workgroupId;
    }

    /// <summary>
    /// The workgroup issues the read model selects, found among the stored issues.
    /// </summary>
    private class WorkgroupIssues(IIssuesRepository issues) : IWorkgroupIssuesSelector
    {
        public IReadOnlyCollection<Id<Issue>> SelectAllIssues(Id<Workgroup> workgroupId) =>
            issues.GetAll().Where(x => x.WorkgroupId == workgroupId).Select(x => x.Id).ToList();

        public bool HasMemberRelatedIssues(Id<User> memberId, Id<Workgroup> workgroupId) => throw new NotSupportedException();
        public IReadOnlyCollection<Id<Issue>> SelectIssuesAssignedToMember(Id<User> memberId, Id<Workgroup> workgroupId) => throw new NotSupportedException();
        public IReadOnlyCollection<Id<Issue>> SelectIssuesRequestedByMember(Id<User> memberId, Id<Workgroup> workgroupId) => throw new NotSupportedException();
        public IReadOnlyCollection<Id<Issue>> SelectIssuesWhereMemberIsDesignatedAcceptor(Id<User> memberId, Id<Workgroup> workgroupId) => throw new NotSupportedException();
        public IReadOnlyCollection<Id<Issue>> SelectIssuesWhereMemberIsInviter(Id<User> memberId, Id<Workgroup> workgroupId) => throw new NotSupportedException();
    }

    private class Role(Id<User> userId) : IAmIssueRequester, IAmIssueAssignee, ICreateIssue, ICanCommentIssue,
        ICanPingCollaborators, ICanChangeHelpRequest, ICanManageIssueWatchers
    {
        public Id<User> UserId { get; } = userId;
    }
}
