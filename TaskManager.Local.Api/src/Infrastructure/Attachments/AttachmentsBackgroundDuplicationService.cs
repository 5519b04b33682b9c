/*
 * Runs as a hosted background loop. About once a second it walks the logged-in users and, for each
 * ready user, takes at most one item from that user's attachment duplication queue. Each user gets
 * a lifetime scope from which the queue repository and the attachments service are resolved, so
 * all queue access and copying happen per user. An item leaves the queue only after duplication
 * succeeds; otherwise the failure is logged and the item waits for a later retry. Errors are
 * caught per item, per user and per pass, so one failure does not stop the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.Attachments;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure.DI;

namespace TaskManager.Local.Api.Infrastructure.Attachments;

public partial class AttachmentsBackgroundDuplicationService(ILogger<AttachmentsBackgroundDuplicationService> logger,
		IUserProfilesService userProfiles,
		ILifetimeScope scope) : BackgroundService
{
	private readonly ILogger<AttachmentsBackgroundDuplicationService> _logger = logger;
	private readonly IUserProfilesService _userProfiles = userProfiles;
	private readonly ILifetimeScope _scope = scope;

	protected override async Task ExecuteAsync(CancellationToken stoppingToken)
	{
		// Task.Delay below also observes the token and throws on cancellation, which ends
		// ExecuteAsync outside the try.
		while (!stoppingToken.IsCancellationRequested)
		{
			try
			{
				var users = _userProfiles.GetLoggedInUsers();
				foreach (var user in users)
				{
					try
					{
						using (_logger.BeginUserScope(user.UserId, user.InstanceId))
						{
							// Checked per user so shutdown does not wait for the rest of the list;
							// return leaves the whole loop, not just this user.
							if (stoppingToken.IsCancellationRequested)
							{
								return;
							}

							// Users that are not upgraded or not initialized are skipped for this
							// pass only and checked again on the next pass.
							if (!user.HasSchemaUpgraded || !user.IsInitialized)
							{
								continue;
							}

							// The scope is disposed at the end of each user's iteration, so
							// resolved services never outlive one job.
							using var userScope = _scope
								.BeginBackgroundServiceScope()
								.BeginUserLifetimeScope(user);

							await ExecuteUserScopeJob(userScope, user, stoppingToken);
						}
					}
					catch (Exception e)
					{
						// Logged and swallowed so the loop goes on to the next user.
						Log.ProcessingUserFailed(_logger, user.UserId, e);
					}
				}
			}
			catch (Exception e)
			{
				Log.ProcessingQueueFailed(_logger, e);
			}

			// Because each pass handles at most one item per user, a user's backlog drains at
			// roughly one item per second at best.
			await Task.Delay(TimeSpan.FromSeconds(1), stoppingToken);
		}
	}

	private async Task ExecuteUserScopeJob(ILifetimeScope userScope, UserProfile userProfile, CancellationToken cancellationToken)
	{
		var duplicationQueue = userScope.Resolve<AttachmentsDuplicationQueueRepository>();
		var attachmentsService = userScope.Resolve<IAttachmentsService>();

		// GetNextItem also claims the item by raising its attempt count. It returns null when
		// nothing is eligible or when another poller won the claim.
		var item = await duplicationQueue.GetNextItem();
		if (item is null)
		{
			return;
		}

		using var ac = ActivityScope.Start("attachment-duplication");

		try
		{
			await attachmentsService.DuplicateAttachments(userProfile, new IAttachmentsService.IssueData
			{
				Id = item.SourceIssueId,
				OwnerId = item.SourceIssueOwnerId,
			}, new IAttachmentsService.IssueData
			{
				Id = item.TargetIssueId,
				OwnerId = item.TargetIssueOwnerId,
			}, item.AttachmentsMap, cancellationToken);

			// Runs only after DuplicateAttachments returns. A failed item stays queued and is
			// picked again a minute after its last peek, while its attempt count is below five.
			await duplicationQueue.RemoveItem(item);
		}
		catch (Exception e)
		{
			// Not rethrown, so the item's failure does not count as a user failure.
			Log.ProcessingItemFailed(_logger, item.SourceIssueId, item.TargetIssueId, e);
		}
	}

	private static partial class Log
	{
		[LoggerMessage(
			EventId = 0,
			Level = LogLevel.Error,
			Message = "Error duplicating attachments from issue {sourceIssueId} to issue {targetIssueId}"
		)]
		public static partial void ProcessingItemFailed(
			ILogger logger,
			string sourceIssueId,
			string targetIssueId,
			Exception exception);

		[LoggerMessage(
			EventId = 1,
			Level = LogLevel.Error,
			Message = "Failed to process attachments duplication queue for user {userId}."
		)]
		public static partial void ProcessingUserFailed(
			ILogger logger,
			Id<User> userId,
			Exception exception);

		[LoggerMessage(
			EventId = 2,
			Level = LogLevel.Error,
			Message = "Failed to process attachments duplication queue."
		)]
		public static partial void ProcessingQueueFailed(
			ILogger logger,
			Exception exception);
	}
}
