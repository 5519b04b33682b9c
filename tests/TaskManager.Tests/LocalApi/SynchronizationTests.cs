/*
 * Two test classes. The first starts a second local API process with a data folder of its own,
 * pointed at the same central server as the fixture, signs the same user in, and checks that an
 * issue made on either device can then be read on the other. The second runs the pending commands
 * phase once, with one object standing in for every collaborator. That object's observer throws
 * when events are applied, and the test checks how the queue is left and how the result is
 * reported.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using TaskManager.Application;
using TaskManager.Application.IssueHelpRequests;
using TaskManager.Common;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Commands;
using TaskManager.Infrastructure.Synchronization;
using TaskManager.Infrastructure.Synchronization.Phases.ExecutePendingCommands;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// Synchronization between two devices of one user: a second local API program, with application
/// data of its own, signs the same user in against the same central server stand-in.
/// </summary>
public class SynchronizationTests(SignedInProgram program) : IClassFixture<SignedInProgram>, IAsyncLifetime
{
    /// <summary>
    /// The second device needs databases of its own, so it gets a separate temp folder;
    /// DisposeAsync deletes it.
    /// </summary>
    private readonly string _secondAppData = Directory.CreateTempSubdirectory().FullName;
    private Process? _second;

    /// <summary>
    /// Nothing to prepare here, because the test starts the second process itself only after the
    /// first device holds an issue.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        // Kill only runs when the test actually got as far as starting the second process and it
        // is still running; the whole process tree is stopped.
        if (_second is { HasExited: false })
        {
            _second.Kill(entireProcessTree: true);
            await _second.WaitForExitAsync();
        }

        _second?.Dispose();
        // An IOException while deleting the folder is swallowed so that cleanup cannot fail the
        // test.
        try
        {
            Directory.Delete(_secondAppData, true);
        }
        catch (IOException)
        {
        }
    }

    [Fact]
    public async Task IssuesCreatedOnEitherDevice_ReachTheOtherDevice()
    {
        var firstId = await program.PostForId("issues", new { title = "Made on the first device" });
        // The create command runs in the background, so this polls until the issue reads back as
        // an object; Until treats a 404 as not yet.
        await program.Until($"issues/{firstId}", issue => issue.Type == JTokenType.Object);

        var api = $"http://127.0.0.1:{SignedInProgram.FreePort()}";
        // Passing the fixture's remote address makes both devices sync through one central server;
        // the process belongs to this class, not to the fixture.
        _second = SignedInProgram.Start(_secondAppData, ["--urls", api, .. SignedInProgram.RemoteSettings(program.Remote)]);
        // The health response is thrown away; the wait lasts until the program answers, or until
        // two minutes pass or the process exits.
        using (await SignedInProgram.GetWhenListening(_second, $"{api}/health/check"))
        {
        }

        using var http = new HttpClient { BaseAddress = new Uri(api) };
        // Same credentials as the fixture's sign-in, so both devices belong to one user.
        using var login = await http.PostAsJsonAsync("accounts/login", new { userName = "alice@example.com", password = "pw", timeZone = "UTC" });
        login.EnsureSuccessStatusCode();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)JObject.Parse(await login.Content.ReadAsStringAsync())["access_token"]!);

        // Read returns null if the issue never arrives, so the assertion fails on a null title
        // instead of throwing.
        Assert.Equal("Made on the first device", (string?)(await Read(http, $"issues/{firstId}"))?["data"]?["title"]);

        using var second = await http.PostAsJsonAsync(SignedInProgram.Versioned("issues"), new { title = "Made on the second device" });
        var secondId = (string)JObject.Parse(await second.Content.ReadAsStringAsync())["id"]!;
        // The longer 30 second limit covers the issue's trip from the second device through the
        // central server.
        var onFirst = await program.Until($"issues/{secondId}", issue => issue.Type == JTokenType.Object, 30);
        Assert.Equal("Made on the second device", (string?)onFirst?["data"]?["title"]);
    }

    /// <summary>Reads <paramref name="path"/> from the second device until it is found.</summary>
    private static async Task<JToken?> Read(HttpClient http, string path)
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            using var response = await http.GetAsync(SignedInProgram.Versioned(path));
            // Any non-success status counts as not yet; once the deadline passes, the last
            // response gives null unless it succeeded.
            if (response.IsSuccessStatusCode || DateTime.UtcNow > deadline)
            {
                return response.IsSuccessStatusCode ? JToken.Parse(await response.Content.ReadAsStringAsync()) : null;
            }

            await Task.Delay(200);
        }
    }
}

/// <summary>
/// The pending commands phase of synchronization, over doubles of the queue, the executor and the
/// observers.
/// </summary>
public class ExecutePendingCommandsPhaseTests
{
    /// <summary>
    /// One class implements every interface, so the same instance fills each constructor parameter.
    /// </summary>
    private class Doubles : ICreateExecutePendingCommandsPhaseLogger, IPendingCommandsQueue, IExecuteCommand, IRevertChanges,
        ICreateCommandDomainEventsObserversRegistry, IDomainEventsObserversRegistry, INotifyWhenCommandExecutionFails, IEventStreamMappersRegistry
    {
        /// <summary>
        /// The queue holds one command; the first call to Dequeue, Remove or RemoveErrored clears
        /// Pending, so Peek returns null from then on, and QueueCalls records which call took it.
        /// </summary>
        public ICommand? Pending = new ResetHelpRequests(removeDuringReversal: false);
        public readonly List<string> QueueCalls = [];

        public ILogger Create() => NullLogger.Instance;
        public ICommand Peek() => Pending!;
        public void Dequeue(ICommand command, CommandGroupId commandsExecutionGroupId) => Taken(nameof(Dequeue));
        public void Remove(ICommand command) => Taken(nameof(Remove));
        public void RemoveErrored(ICommand command) => Taken(nameof(RemoveErrored));
        private void Taken(string call)
        {
            Pending = null;
            QueueCalls.Add(call);
        }

        public void Execute<TCommand>(ITrackStoredEvents eventsTracker, TCommand command) where TCommand : ICommand { }
        public bool RevertNotConsentedChanges(CancellationToken cancellationToken) => false;
        public void RevertCommandEvents(ICommand command) { }
        public IDomainEventsObserversRegistry Create(ICommand command) => this;
        /// <summary>
        /// Apply throwing is the observer failure under test; every other member does nothing or
        /// returns empty.
        /// </summary>
        public void Apply(IEnumerable<IEvent> domainEvents, EventOrigin origin) => throw new InvalidOperationException("observer failed");
        public void Revert(IEnumerable<IEvent> domainEvents) { }
        public void AcceptChanges(IStateChangeDescriptor changeDescriptor) { }
        public void Dispose() { }
        public void Notify(IReadOnlyCollection<ICommand> commands) { }
        public IMapEventStream? GetByName(string name) => null;
        public IMapEventStream? GetByEntityType(Type type) => null;
        public IMapEventStream? GetByType<T>() where T : IAggregateRoot => null;
        public IReadOnlyCollection<IMapEventStream> GetAll() => [];
    }

    [Fact]
    public void ObserverFailure_RemovesTheCommandAsFailed_WithoutDequeuingItAsExecuted()
    {
        var doubles = new Doubles();
        var profile = new UserProfile("u1", "Me", Path.GetTempPath(), "", "", "", "", DateTime.MaxValue);
        var phase = new ExecutePendingCommandsPhase(doubles, doubles, doubles, doubles, doubles, doubles, profile, null!, doubles);
        using var context = new StateSynchronizationContext(CancellationToken.None, null!, profile.UserId);

        var result = phase.Execute(UninitializedProfileHandlingStrategy.Allow, context);

        // Exactly one queue call is expected: the command leaves through RemoveErrored, never
        // through Dequeue or Remove.
        Assert.Equal(["RemoveErrored"], doubles.QueueCalls);
        Assert.Empty(result.Data.SucceededCommands);
        Assert.Single(result.Data.FailedCommands);
    }
}
