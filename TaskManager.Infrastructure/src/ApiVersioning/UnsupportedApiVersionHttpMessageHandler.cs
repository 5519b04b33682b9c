/*
 * Delegating handler that watches responses for HTTP 412. When the request carries a user profile,
 * it turns off synchronization for that user through IUserProfilesService and logs a warning. It
 * never alters or replaces the response, so callers still see the 412 and decide how to fail.
 */
using System.Net;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.ApiVersioning;

public class UnsupportedApiVersionHttpMessageHandler : DelegatingHandler
{
    private readonly IUserProfilesService _profilesService;
    private readonly ILogger _logger;

    public UnsupportedApiVersionHttpMessageHandler(IUserProfilesService profilesService, ILoggerFactory loggerFactory)
    {
        _profilesService = profilesService;
        _logger = loggerFactory.CreateLogger(nameof(UnsupportedApiVersionHttpMessageHandler));
    }
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The inner handlers and the network run first; the check only inspects what comes back.
        var response = await base.SendAsync(request, cancellationToken);
        UserProfile profile = request.GetUserProfile();
        // A request sent without an attached profile passes through untouched, even on a 412.
        if (response.StatusCode == HttpStatusCode.PreconditionFailed && _profilesService is not null && profile is not null)
        {
            _profilesService.DisableSynchronization(profile);
            Log.SynchronizationDisabled(_logger, profile.UserId, request.RequestUri!.OriginalString);
        }

        return response;
    }

    private static class Log
    {
        /// <summary>
        /// LoggerMessage.Define builds the formatting delegate once, so each call only fills userId
        /// and requestUrl into the template.
        /// </summary>
        private static readonly Action<ILogger, Id<User>, string, Exception?> _synchronizationDisabledMessage = LoggerMessage.Define<Id<User>, string>(
            LogLevel.Warning,
            new EventId(0, nameof(SynchronizationDisabled)),
            "Unsupported API version. Synchronization disabled for user {userId}. Url: {requestUrl}.");

        public static void SynchronizationDisabled(ILogger logger, Id<User> userId, string requestUrl)
        {
            _synchronizationDisabledMessage(logger, userId, requestUrl, null);
        }
    }
}
