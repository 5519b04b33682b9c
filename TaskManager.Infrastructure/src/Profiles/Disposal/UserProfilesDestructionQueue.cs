/*
 * Keeps profile destruction requests in a database, while subclasses supply the SQL for peek,
 * dequeue and enqueue. Enqueue logs the user out of all devices, inserts the request and sets a
 * shared signal that consumers wait on through Signal. Peek and dequeue each open their own
 * connection, so a peeked request stays queued until Dequeue is called with its id.
 */
using System.Data;
using Dapper;
using TaskManager.Application;
using TaskManager.Common;

namespace TaskManager.Infrastructure.Profiles.Disposal;

public abstract class UserProfilesDestructionQueue : IUserProfilesDestructionQueue
{
    /// <summary>
    /// Static, so every instance shares one event; an AutoResetEvent releases one waiter per Set
    /// and then resets itself.
    /// </summary>
    private static readonly AutoResetEvent ChangeSignal = new(false);
    /// <summary>
    /// These cached SQL texts are static and therefore shared by all subclasses, so the first
    /// instance to build each one fixes it for the whole process.
    /// </summary>
    private static string? _peekQueryText;
    private static string? _dequeueCommandText;
    private static string? _enqueueCommandText;

    private readonly ICreateUsersDestructionDbConnection _connectionFactory;
    private readonly IUserProfilesService _userProfiles;

    protected abstract string BuildPeekQueryText();
    protected abstract string BuildDequeueCommandText();
    protected abstract string BuildEnqueueCommandText();

    private string PeekQueryText => _peekQueryText ??= BuildPeekQueryText();
    private string DequeueCommandText => _dequeueCommandText ??= BuildDequeueCommandText();
    private string EnqueueCommandText => _enqueueCommandText ??= BuildEnqueueCommandText();

    protected UserProfilesDestructionQueue(
        ICreateUsersDestructionDbConnection connectionFactory,
        IUserProfilesService userProfiles)
    {
        _connectionFactory = connectionFactory;
        _userProfiles = userProfiles;
    }

    public async Task EnqueueUserProfileDestruction(Id<Domain.Users.User> userId)
    {
        // Devices are logged out before the row is inserted; if the logout throws, nothing is
        // enqueued and the signal is not set.
        await _userProfiles.LogOutAllDevicesAsync(userId);

        using var db = CreateDbConnection();

        await db.ExecuteAsync(EnqueueCommandText, new { userId });

        ChangeSignal.Set();
    }

    public async Task<UserProfileDestructionRequest?> PeekNextRequest(CancellationToken cancellationToken)
    {
        using var db = CreateDbConnection();
        // The peek query must yield at most one row: Dapper throws if it returns more, and null
        // means the queue is empty.
        return await db.QuerySingleOrDefaultAsync<UserProfileDestructionRequest?>(PeekQueryText);
    }

    public async Task Dequeue(UserProfileDestructionRequest request)
    {
        using var db = CreateDbConnection();
        await db.ExecuteAsync(DequeueCommandText, new { requestId = request.RequestId });
    }

    public WaitHandle Signal => ChangeSignal;

    private IDbConnection CreateDbConnection()
    {
        return _connectionFactory.Create();
    }
}
