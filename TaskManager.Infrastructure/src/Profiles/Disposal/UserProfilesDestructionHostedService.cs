/*
 * Runs a background loop that drains the profile destruction queue. It peeks the next request,
 * destroys the matching user profile if one exists, and only then dequeues the request, repeating
 * until the queue reports empty. Between drains it waits on the queue's signal, or for one minute
 * if no signal comes, so new requests are picked up promptly and a missed signal is still covered.
 * Any exception ends the current drain and is logged, and the loop resumes after the same wait, so
 * a failing request is retried rather than lost.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx.Interop;
using TaskManager.Application;
using TaskManager.Common;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using ILoggerFactory = Microsoft.Extensions.Logging.ILoggerFactory;

namespace TaskManager.Infrastructure.Profiles.Disposal;

public partial class UserProfilesDestructionHostedService : BackgroundService
{
    private readonly TimeSpan _waitTimeout;
    private readonly IUserProfilesDestructionQueue _queue;
    private readonly IUserProfilesService _userProfiles;
    private readonly IDestroyUserProfile _profileDestroyer;
    private readonly ILogger _logger;

    public UserProfilesDestructionHostedService(
        IUserProfilesDestructionQueue queue,
        IUserProfilesService userProfiles,
        IDestroyUserProfile profileDestroyer,
        ILoggerFactory loggerFactory)
    {
        // Upper bound on the idle wait, so the queue is polled again at least once a minute even
        // if no signal arrives.
        _waitTimeout = TimeSpan.FromMinutes(1);
        _queue = queue;
        _userProfiles = userProfiles;
        _profileDestroyer = profileDestroyer;
        _logger = loggerFactory.CreateLogger<UserProfilesDestructionHostedService>();
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            UserProfileDestructionRequest? request = null;

            try
            {
                // Each pass handles exactly one request; the loop exits on an empty queue, on
                // cancellation, or when an exception escapes to the catch below.
                while (!stoppingToken.IsCancellationRequested)
                {
                    Log.PeekingQueue(_logger);
                    request = await _queue.PeekNextRequest(stoppingToken);

                    if (request == null)
                    {
                        Log.QueueEmpty(_logger);
                        break;
                    }

                    // Stopping here leaves the peeked request in the queue, because it is removed
                    // only by the Dequeue call further down.
                    if (stoppingToken.IsCancellationRequested) break;

                    Log.ProcessingRequest(_logger, request.RequestId, request.UserId);

                    var userProfile = await _userProfiles.GetByUserIdAsync(request.UserId);
                    // A request with no matching profile is still dequeued below, so it cannot
                    // hold up the requests behind it.
                    if (userProfile != null)
                    {
                        Log.DestroyingUserProfile(_logger, userProfile.UserId);
                        await _profileDestroyer.Destroy(userProfile);
                        Log.UserProfileDestroyed(_logger, userProfile.UserId);
                    }

                    // This runs only after Destroy has completed; if Destroy throws, the request
                    // stays queued and the next drain peeks it again.
                    await _queue.Dequeue(request);
                    Log.RequestDequeued(_logger, request.RequestId);
                }
            }
            catch (Exception ex)
            {
                // Unknown is logged when the failure happened before any request was read in this
                // drain.
                Log.ErrorDestroyingUserProfile(
                    _logger,
                    request?.UserId ?? Id<Domain.Users.User>.Unknown,
                    ex);
            }

            // Returns when the queue signals or after _waitTimeout, whichever comes first, and
            // then the outer loop starts a new drain.
            await WaitHandleAsyncFactory.FromWaitHandle(_queue.Signal, _waitTimeout, stoppingToken);
            request = null;
        }
    }

    private static partial class Log
    {
        /// <summary>
        /// Source-generated log methods; event ids 0 to 6 each mark a distinct step of the drain
        /// loop.
        /// </summary>
        [LoggerMessage(
              EventId = 0,
              Level = LogLevel.Debug,
              Message = "Peeking profiles destruction queue")]
        public static partial void PeekingQueue(ILogger logger);

        [LoggerMessage(
              EventId = 1,
              Level = LogLevel.Debug,
              Message = "Profiles destruction queue empty")]
        public static partial void QueueEmpty(ILogger logger);

        [LoggerMessage(
              EventId = 2,
              Level = LogLevel.Information,
              Message = "Processing profile destruction request {RequestId} for user {UserId}")]
        public static partial void ProcessingRequest(ILogger logger, int requestId, Id<Domain.Users.User> userId);

        [LoggerMessage(
              EventId = 3,
              Level = LogLevel.Debug,
              Message = "Destroying user profile for user {UserId}")]
        public static partial void DestroyingUserProfile(ILogger logger, Id<Domain.Users.User> userId);

        [LoggerMessage(
              EventId = 4,
              Level = LogLevel.Debug,
              Message = "User profile successfully destroyed for user {UserId}")]
        public static partial void UserProfileDestroyed(ILogger logger, Id<Domain.Users.User> userId);

        [LoggerMessage(
              EventId = 5,
              Level = LogLevel.Error,
              Message = "Error destroying user profile for user {UserId}")]
        public static partial void ErrorDestroyingUserProfile(ILogger logger, Id<Domain.Users.User> userId, Exception ex);

        [LoggerMessage(
              EventId = 6,
              Level = LogLevel.Debug,
              Message = "Dequeued request {RequestId}")]
        public static partial void RequestDequeued(ILogger logger, int requestId);
    }
}
