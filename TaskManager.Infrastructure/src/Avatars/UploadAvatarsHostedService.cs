using System;
using System.Threading;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.Users;
using TaskManager.Extensions.Hosting;

namespace TaskManager.Infrastructure.Avatars
{
    /// <summary>
    /// Runs the avatar upload work as a timed background job, passing a one-second interval to its
    /// base class. Each run fetches the logged-in user profiles. For each profile that has
    /// credentials and an upgraded schema, it creates a scope and lets that scope's queue processor
    /// take a turn. An exception for one profile is logged and the loop moves on to the next
    /// profile. Cancellation ends the run before the next profile.
    /// </summary>
    public class UploadAvatarsHostedService : IntervalJobHostedService
    {
        readonly IUserProfilesService _userProfilesService;
        readonly ICreateAvatarUploadQueueProcessorScope _uploadProcessorScopeFactory;

        /// <summary>
        /// LoggerMessage.Define builds each log delegate once, so the message template is not
        /// parsed again on every call.
        /// </summary>
        static readonly Action<ILogger, Exception> LogRetrievingUserProfiles =
            LoggerMessage.Define(LogLevel.Trace,
                new EventId(0, "UserProfilesRetrieving"),
                "Retrieving user profiles");

        static readonly Action<ILogger, Exception> LogCancellationRequested =
            LoggerMessage.Define(LogLevel.Trace,
                new EventId(0, "CancellationRequested"),
                "Cancellation requested");

        static readonly Action<ILogger, string, Exception> LogUserWithoutCredentials =
            LoggerMessage.Define<string>(LogLevel.Debug,
                new EventId(0, "UserWithoutCredentials"),
                "User {userId} without credentials, skipping avatars upload");

        static readonly Action<ILogger, string, Exception> LogAvatarUploadingError =
            LoggerMessage.Define<string>(LogLevel.Error,
                new EventId(0, "AvatarUploadingError"),
                "Avatar uploading error for user: {userId}");

        public UploadAvatarsHostedService(
            ILoggerFactory loggerFactory,
            IUserProfilesService userProfilesService,
            ICreateAvatarUploadQueueProcessorScope uploadProcessorScopeFactoryFactory)
            : base(CreateLogger(loggerFactory), TimeSpan.FromSeconds(1))
        {
            _userProfilesService = userProfilesService;
            _uploadProcessorScopeFactory = uploadProcessorScopeFactoryFactory;
        }

        /// <summary>
        /// It is static because it has to run inside the base constructor call, before any instance
        /// state exists.
        /// </summary>
        static ILogger CreateLogger(ILoggerFactory loggerFactory)
        {
            return loggerFactory.CreateLogger(typeof(UploadAvatarsHostedService).Name);
        }

        protected override void ExecuteJob(CancellationToken token)
        {
            LogRetrievingUserProfiles(Logger, default);

            var profiles = _userProfilesService.GetLoggedInUsers();

            foreach (var profile in profiles)
            {
                try
                {
                    // Cancellation is checked once per profile. A processor that is already
                    // running also gets the token and checks it before uploading.
                    if (token.IsCancellationRequested)
                    {
                        LogCancellationRequested(Logger, default);

                        return;
                    }

                    if (!profile.HasCredentials)
                    {
                        LogUserWithoutCredentials(Logger, profile.UserId.Value, default);

                        continue;
                    }

                    // skip if schema is not upgraded
                    if (!profile.HasSchemaUpgraded)
                    {
                        continue;
                    }

                    // A new scope is created for each profile and disposed at the end of the
                    // iteration, even when an exception is thrown.
                    using var uploadProcessorScope = _uploadProcessorScopeFactory.Create(profile);

                    var avatarUploadQueueProcessor = uploadProcessorScope.GetUploadQueueProcessor();

                    // process queue for user
                    avatarUploadQueueProcessor.Process(token);
                }
                catch (Exception exc)
                {
                    // Catching here means one profile's failure, including a wrapped upload
                    // exception, does not stop processing of the others.
                    LogAvatarUploadingError(Logger, profile.UserId.Value, exc);
                }
            }
        }
    }
}
