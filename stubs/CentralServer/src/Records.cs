// Stand-in for the central server: what the clients report or ask for, kept in memory: API keys,
// user invitations, removal requests, statistics, disabled synchronization incidents and the
// remote requests (logs packages, database resets) of each user.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace CentralServer;

public record Report(string? UserId, string Kind, string Body, DateTime ReceivedAt);

public class RemoteRequest
{
    public required long RequestId { get; init; }
    public bool Acknowledged { get; set; }
    public bool Completed { get; set; }
    public string? PackageName { get; set; }
}

public class Records
{
    private readonly ConcurrentDictionary<string, (string UserId, string KeyName)> _apiKeys = new();
    private readonly ConcurrentDictionary<string, List<RemoteRequest>> _remoteRequests = new();
    private long _lastRequestId;

    public ConcurrentQueue<Report> Reports { get; } = new();
    public ConcurrentDictionary<string, DateTime> RemovalRequests { get; } = new();

    public string AddApiKey(string userId, string keyName)
    {
        var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        _apiKeys[key] = (userId, keyName);
        return key;
    }

    public string? ApiKeyOwner(string apiKey) => _apiKeys.TryGetValue(apiKey, out var entry) ? entry.UserId : null;

    public void Add(string? userId, string kind, string body) => Reports.Enqueue(new Report(userId, kind, body, DateTime.UtcNow));

    /// <summary>
    /// The requests of one kind ("logs", or "db/{instance}") for one user, oldest first.
    /// </summary>
    public List<RemoteRequest> RemoteRequests(string userId, string kind) =>
        _remoteRequests.GetOrAdd(userId + "/" + kind, _ => new List<RemoteRequest>());

    /// <summary>
    /// Queues a new request of one kind for one user, as the server's operators would.
    /// </summary>
    public RemoteRequest Queue(string userId, string kind)
    {
        var request = new RemoteRequest { RequestId = Interlocked.Increment(ref _lastRequestId) };
        var requests = RemoteRequests(userId, kind);
        lock (requests)
            requests.Add(request);
        return request;
    }
}
