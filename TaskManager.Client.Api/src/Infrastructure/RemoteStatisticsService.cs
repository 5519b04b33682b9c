/*
 * Reports client app versions and issues-list widget installations to a remote statistics
 * endpoint. Both methods look up the user's profile and skip the call when required input is
 * missing. Otherwise they post to a relative path on a named HttpClient from the factory, passing
 * the profile with the request. Failures of the HTTP call, including a non-success status, are
 * logged as warnings and not rethrown to the caller.
 */
using Newtonsoft.Json;
using TaskManager.Identity;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Http;
using TaskManager.Infrastructure.Mvc;
using TaskManager.Infrastructure.Mvc.ClientInfo;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Client.Api.Infrastructure
{
    public partial class RemoteStatisticsService : IReportClientVersion,IReportIssuesListWidgetInstallation
    {
        readonly IHttpClientFactory _httpClientFactory;
        private readonly IUserProfilesService _profilesService;
        private readonly ILogger _logger;

        public RemoteStatisticsService(IHttpClientFactory httpClientFactory, IUserProfilesService profilesService, ILoggerFactory loggerFactory)
        {
            _httpClientFactory = httpClientFactory;
            _profilesService = profilesService;
            _logger = loggerFactory.CreateLogger("RemoteStatisticsService");
        }

        public async Task ReportClientVersion(Id<User> userId, string platform, ClientAppVersions versions, CancellationToken cancellationToken)
        {
            var requestUri = "stats/client/version";
            var profile = await _profilesService.GetByUserIdAsync(userId);

            // Nothing is reported without a platform, or when versions are absent or empty.
            if (string.IsNullOrEmpty(platform) || versions is null || versions.IsEmpty) return;
            // The JSON body is built by hand from three strings. For example, platform ios with
            // bundle version 1.2 and native version 3.4 gives {"platform":"ios", "version":"1.2",
            // "nativeVersion":"3.4"}.
            var requestBody = $@"{{""platform"":""{platform}"", ""version"":""{versions.BundleVersion}"", ""nativeVersion"":""{versions.NativeVersion}""}}";
            try
            {
                using (var client = CreateHttpClient())
                using (var response = await client.PostAsync(requestUri, new StringContent(requestBody, System.Text.Encoding.UTF8, "application/json"), profile, cancellationToken))
                {
                    // This throws on a non-success status, so the catch below logs it the same way
                    // as a transport failure.
                    response.EnsureSuccessStatusCode();
                    return;
                }
            }
            catch (Exception e)
            {
                Log.ErrorReportingVersion(_logger, e);
            }
        }

        public async Task Report(Id<User> userId, string platform, DateTime date, CancellationToken cancellationToken)
        {
            var requestUri = "stats/widgets/issues-list/installations";
            var profile = await _profilesService.GetByUserIdAsync(userId);

            if (string.IsNullOrEmpty(platform)) return;
            try {
                using (var client = CreateHttpClient())
                using (var response = await client.PostAsync(requestUri, new JsonContent(new { platform, date }), profile, cancellationToken))
                {
                    response.EnsureSuccessStatusCode();
                    return;
                }
            }
            catch (Exception e)
            {
                Log.ErrorReportingIssuesListWidgetInstallation(_logger, e);
            }
        }

        /// <summary>
        /// Each call creates a client under a fixed name, so its settings come from that named
        /// registration. The using blocks dispose it after one request.
        /// </summary>
        HttpClient CreateHttpClient() => _httpClientFactory.CreateClient("RemoteStatisticsHttpClient");



        static partial class Log {
            /// <summary>
            /// These are source-generated logging methods, all at warning level. Event ids 0 to 2
            /// tell the three messages apart.
            /// </summary>
            [Microsoft.Extensions.Logging.LoggerMessage(EventId=0, Level=LogLevel.Warning, Message="Error reporting client app version")]
            public static partial void ErrorReportingVersion(ILogger logger, Exception e);
            [Microsoft.Extensions.Logging.LoggerMessage(EventId=1, Level=LogLevel.Warning, Message="Error reporting mailbox operation")]
            public static partial void ErrorReportingMailboxOperation(ILogger logger, Exception e);
            [Microsoft.Extensions.Logging.LoggerMessage(EventId=2, Level=LogLevel.Warning, Message="Error reporting issues list widget installation")]
            public static partial void ErrorReportingIssuesListWidgetInstallation(ILogger logger, Exception e);
        }
    }
}
