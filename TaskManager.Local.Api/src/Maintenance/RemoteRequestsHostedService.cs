/*
 * Every five minutes, this job walks each user profile and handles two kinds of remote request for
 * it: building a logs package and resetting the user's database. For each profile, the logs step
 * completes before the reset step starts, because both tasks are blocked on with Wait. Each step
 * follows the same pattern: look up a pending request id, return if there is none, acknowledge the
 * request, then do the work. Exceptions raised inside a step are logged and not rethrown, so a
 * failure for one user does not stop the loop over the others.
 */
using Autofac;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using TaskManager.Application;
using TaskManager.Application.LogsPackages;
using TaskManager.Common.IdGeneration;
using TaskManager.Extensions.Hosting;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Profiles.Disposal;
using TaskManager.LogsCollector;
using TaskManager.Local.Api.Logging.Services;
using TaskManager.Local.Api.Maintenance.Database;

namespace TaskManager.Local.Api.Maintenance;

public partial class RemoteRequestsHostedService : IntervalJobHostedService
{
	private readonly ILogger<RemoteRequestsHostedService> _logger;
	private readonly IUserProfilesService _userProfiles;
	/// <summary>
	/// Root scope from which a per-user scope is opened, so that user-specific services can be
	/// resolved in the logs step.
	/// </summary>
	private readonly ILifetimeScope       _scope;

	/// <summary>
	/// Store of logs package requests, queried per profile and acknowledged with the generated
	/// package name.
	/// </summary>
	private readonly LogsPackagesRequests   _logsPackagesRequests;
	/// <summary>
	/// Store of database reset requests, keyed by user id and instance id, which is both
	/// acknowledged and later marked done.
	/// </summary>
	private readonly UserDbResetRequests    _userDbResetRequests;
	private readonly IDestroyUserProfile    _profileDestroyer;
	private readonly IHandleLogsCollection  _logsCollector;

	/// <summary>
	/// Passes a fixed five-minute interval to the base class, which schedules the ExecuteJob runs.
	/// </summary>
	public RemoteRequestsHostedService(
		ILogger<RemoteRequestsHostedService> logger,
		IUserProfilesService                 userProfiles,
		ILifetimeScope                       scope,
		LogsPackagesRequests                 logsPackagesRequests,
		UserDbResetRequests                  userDbResetRequests,
		IDestroyUserProfile                  profileDestroyer,
		IHandleLogsCollection                logsCollector
	)
		: base(logger, TimeSpan.FromMinutes(5))
	{
		_logger            = logger;
		_userProfiles      = userProfiles;
		_scope             = scope;
		_logsPackagesRequests = logsPackagesRequests;
		_userDbResetRequests  = userDbResetRequests;
		_profileDestroyer     = profileDestroyer;
		_logsCollector        = logsCollector;
	}

	/// <summary>
	/// Cancellation is checked only between users, so a user whose processing has already started
	/// is handled to the end or until Wait observes the token.
	/// </summary>
	protected override void ExecuteJob(CancellationToken cancellationToken)
	{
		var profiles = _userProfiles.GetAll();
		foreach (var userProfile in profiles)
		{
			if (cancellationToken.IsCancellationRequested)
				return;

			// Wait with the token throws OperationCanceledException out of this method if
			// cancellation is requested while a step is still running.
			BuildLogsPackageForUserIfRequested(userProfile, cancellationToken).Wait(cancellationToken);
			ResetUserDbIfRequested            (userProfile, cancellationToken).Wait(cancellationToken);
		}
	}

	private async Task BuildLogsPackageForUserIfRequested(
		UserProfile       userProfile,
		CancellationToken cancellationToken
	)
	{
		// The scope is opened before the request check, so it exists even when there is no
		// request, and it is disposed asynchronously on every return path.
		await using var userScope = _scope.BeginBackgroundServiceScope().BeginUserLifetimeScope(userProfile);

		var userId = userProfile.UserId;
		Log.CheckingForLogsRequests(_logger, userId);
		// Stays null only if the lookup fails, and that path returns before requestId is read.
		long? requestId = null;
		try
		{
			requestId = await _logsPackagesRequests.GetLogsPackageRequestId(userProfile);
		}
		catch (Exception ex)
		{
			Log.LogsRequestsCheckError(_logger, userId, ex);
			return;
		}

		// A null id means no pending request for this user.
		if (requestId == null)
		{
			Log.NoLogsRequests(_logger, userId);
			return;
		}

		Log.GotLogsRequestForUser(_logger, requestId.Value, userId);
		try
		{
			// Both generators come from the user scope rather than the root scope, so their
			// registrations for this user apply.
			var idGenerator = userScope.Resolve<IGenerateIdentifier>();
			var packageNameGenerator = userScope.Resolve<IGenerateLogShipmentPackageUniqueName>();

			var packageId   = idGenerator.Next();
			// A fresh GUID string is the input, so each call produces a distinct name even for
			// repeated requests.
			var packageName = packageNameGenerator.Generate(Guid.NewGuid().ToString());
			Log.GeneratingLogsPackage(_logger, packageName);

			// This is the last cancellation check; once the request is acknowledged, collection
			// runs without checking the token again.
			if (cancellationToken.IsCancellationRequested)
				return;

			// Acknowledgement happens before collection, so if the collector throws, the request
			// remains acknowledged with this package name and only the error is logged.
			await _logsPackagesRequests.AcknowledgeRequest(userId, requestId.Value, packageName);

			_logsCollector.Execute(packageId, packageName, userId);
			Log.LogsPackageGenerated(_logger, packageName);
		}
		catch (Exception ex)
		{
			Log.LogsPackageGeneratingError(_logger, userId, ex);
			return;
		}
	}

	/// <summary>
	/// Runs acknowledge, log out, a 5 s pause, backup, destroy and then mark as reset, in that
	/// order. The first exception skips every later step, so SetDbReset is reached only after the
	/// profile has been destroyed.
	/// </summary>
	private async Task ResetUserDbIfRequested(
		UserProfile       userProfile,
		CancellationToken cancellationToken
	)
	{
		var userId      = userProfile.UserId;
		var instanceId  = userProfile.InstanceId;
		
		Log.CheckingForUserDbResetRequests(_logger, userId);
		long? requestId;
		try
		{
			requestId = await _userDbResetRequests.GetUserDbResetRequestId(userId, instanceId);
		}
		catch (Exception ex)
		{
			Log.UserDbResetRequestsCheckError(_logger, userId, ex);
			return;
		}

		if (requestId == null)
		{
			Log.NoUserDbResetRequests(_logger, userId);
			return;
		}

		Log.GotUserDbResetRequestForUser(_logger, requestId.Value, userId);
		try
		{
			await _userDbResetRequests.AcknowledgeRequest(userId, requestId.Value, instanceId);

			Log.LoggingOutUser(_logger, userId);
			// The logout is issued with Common.DeviceId.Unknown as the device id.
			await _userProfiles.LogOutAsync(userId, Common.DeviceId.Unknown);
			// The delay honours cancellation; if it is cancelled, it throws into the catch below,
			// is logged as a reset error, and the profile is neither backed up nor destroyed.
			await Task.Delay(5000, cancellationToken);

			Log.BackupProfile(_logger, userId);
			// The backup runs before Destroy, so the profile's files survive as a copy. If the
			// copy throws, Destroy is skipped.
			BackupProfile(userProfile);
			Log.DestroyingProfile(_logger, userId);
			await _profileDestroyer.Destroy(userProfile);
			Log.DbReset(_logger, userId);

			await _userDbResetRequests.SetDbReset(userId, requestId.Value, instanceId);
		}
		catch (Exception ex)
		{
			Log.DbResetError(_logger, userId, ex);
		}
	}

	/// <summary>
	/// The copy goes to a sibling directory named after the base path plus an underscore and a
	/// 14-digit UTC timestamp in yyyyMMddHHmmss form. Two backups in the same second share that
	/// directory, and later files overwrite earlier ones.
	/// </summary>
	private static void BackupProfile(UserProfile userProfile)
	{
		var sourceDirectory     = new DirectoryInfo(userProfile.BasePath);
		var destinationDirectory = new DirectoryInfo($"{userProfile.BasePath}_{DateTime.UtcNow:yyyyMMddHHmmss}");
		CopyAll(sourceDirectory, destinationDirectory);
	}

	/// <summary>
	/// Copies recursively, depth first: the files at each level are copied with overwrite enabled,
	/// then each subdirectory is created under the target and copied the same way.
	/// </summary>
	private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
	{
		// Needed for the top-level call, where the timestamped directory does not yet exist; in
		// recursive calls the directory was already created by CreateSubdirectory, and this call
		// does nothing.
		_ = Directory.CreateDirectory(target.FullName);

		foreach (var fileInfo in source.GetFiles())
			_ = fileInfo.CopyTo(Path.Combine(target.FullName, fileInfo.Name), true);

		foreach (var subDirectoryInfo in source.GetDirectories())
		{
			var nextTargetSubDirectory = target.CreateSubdirectory(subDirectoryInfo.Name);
			CopyAll(subDirectoryInfo, nextTargetSubDirectory);
		}
	}

	private partial class Log
	{
		/// <summary>
		/// The LoggerMessage attributes let the logging source generator implement these partial
		/// methods. Routine progress is logged at Debug, failures to check for requests at Warning,
		/// and failures while processing a request at Error.
		/// </summary>
		[LoggerMessage(Level = LogLevel.Debug, Message = "Checking remote logs requests for user {userId}", EventName = nameof(CheckingForLogsRequests))]
		public static partial void CheckingForLogsRequests(ILogger logger, Common.Id<Domain.Users.User> userId);

		[LoggerMessage(Level = LogLevel.Debug, Message = "No logs requests found for user {userId}", EventName = nameof(NoLogsRequests))]
		public static partial void NoLogsRequests(ILogger logger, Common.Id<Domain.Users.User> userId);

		[LoggerMessage(Level = LogLevel.Debug, Message = "Got logs request {requestId} for user {userId}", EventName = nameof(GotLogsRequestForUser))]
		public static partial void GotLogsRequestForUser(ILogger logger, long requestId, Common.Id<Domain.Users.User> userId);

		[LoggerMessage(Level = LogLevel.Debug, Message = "Generating logs package {packageName}", EventName = nameof(GeneratingLogsPackage))]
		public static partial void GeneratingLogsPackage(ILogger logger, string packageName);

		[LoggerMessage(Level = LogLevel.Debug, Message = "Logs package {packageName} generated successfully, dispatching to sender queue", EventName = nameof(LogsPackageGenerated))]
		public static partial void LogsPackageGenerated(ILogger logger, string packageName);

		[LoggerMessage(Level = LogLevel.Warning, Message = "Error checking logs requests for user {userId}", EventName = nameof(LogsRequestsCheckError))]
		public static partial void LogsRequestsCheckError(ILogger logger, Common.Id<Domain.Users.User> userId, Exception exception);

		[LoggerMessage(Level = LogLevel.Error, Message = "Error generating logs package for user {userId}", EventName = nameof(LogsPackageGeneratingError))]
		public static partial void LogsPackageGeneratingError(ILogger logger, Common.Id<Domain.Users.User> userId, Exception exception);

		[LoggerMessage(Level = LogLevel.Debug, Message = "Checking user DB reset requests for user {userId}", EventName = nameof(CheckingForUserDbResetRequests))]
		public static partial void CheckingForUserDbResetRequests(ILogger logger, Common.Id<Domain.Users.User> userId);

		[LoggerMessage(Level = LogLevel.Warning, Message = "Error checking user DB reset requests for user {userId}", EventName = nameof(UserDbResetRequestsCheckError))]
		public static partial void UserDbResetRequestsCheckError(ILogger logger, Common.Id<Domain.Users.User> userId, Exception exception);

		[LoggerMessage(Level = LogLevel.Debug, Message = "No user DB reset requests found for user {userId}", EventName = nameof(NoUserDbResetRequests))]
		public static partial void NoUserDbResetRequests(ILogger logger, Common.Id<Domain.Users.User> userId);

		[LoggerMessage(Level = LogLevel.Debug, Message = "Got user DB reset request {requestId} for user {userId}", EventName = nameof(GotUserDbResetRequestForUser))]
		public static partial void GotUserDbResetRequestForUser(ILogger logger, long requestId, Common.Id<Domain.Users.User> userId);

		[LoggerMessage(Level = LogLevel.Debug, Message = "Destroying profile for user {userId}", EventName = nameof(DestroyingProfile))]
		public static partial void DestroyingProfile(ILogger logger, Common.Id<Domain.Users.User> userId);

		/// <summary>
		/// This shares its name with the static BackupProfile copy method, so calls in the job are
		/// qualified as Log.BackupProfile to reach this logging method.
		/// </summary>
		[LoggerMessage(Level = LogLevel.Debug, Message = "Backing up profile for user {userId}", EventName = nameof(BackupProfile))]
		public static partial void BackupProfile(ILogger logger, Common.Id<Domain.Users.User> userId);

		[LoggerMessage(Level = LogLevel.Debug, Message = "User DB reset completed for user {userId}", EventName = nameof(DbReset))]
		public static partial void DbReset(ILogger logger, Common.Id<Domain.Users.User> userId);

		[LoggerMessage(Level = LogLevel.Error, Message = "Error resetting DB for user {userId}", EventName = nameof(DbResetError))]
		public static partial void DbResetError(ILogger logger, Common.Id<Domain.Users.User> userId, Exception exception);

		[LoggerMessage(Level = LogLevel.Debug, Message = "Logging out user {userId}", EventName = nameof(LoggingOutUser))]
		public static partial void LoggingOutUser(ILogger logger, Common.Id<Domain.Users.User> userId);
	}
}
