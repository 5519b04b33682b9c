/*
 * Every 30 seconds, per the interval given to the base job service, this job re-sends
 * collaborator-converted notifications that have not been acknowledged to each logged-in user. For
 * each user it opens a user lifetime scope inside a background-service scope, resolves the read
 * model and the SignalR hub context from it, and pushes any pending notification to that user. A
 * failure for one user is logged, and the loop moves on to the next user.
 */
using Autofac;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Extensions.Hosting;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications;
using TaskManager.Infrastructure.PushNotifications.CollaboratorConvertedNotifications.Models;
using TaskManager.ReadModel.Collaborators;

namespace TaskManager.Client.Api.Collaborators;

public class RetryNotAcknowledgedCollaboratorConvertedNotificationsHostedService : IntervalJobHostedService
{
    private readonly IUserProfilesService _userProfilesService;
    private readonly ILifetimeScope _scope;

    public RetryNotAcknowledgedCollaboratorConvertedNotificationsHostedService(
        ILogger<RetryNotAcknowledgedCollaboratorConvertedNotificationsHostedService> logger,
        IUserProfilesService userProfilesService,
        ILifetimeScope scope)
        : base(logger, TimeSpan.FromSeconds(30))
    {
        _userProfilesService = userProfilesService;
        _scope = scope;
    }

    protected override void ExecuteJob(CancellationToken token)
    {
        var users = _userProfilesService.GetLoggedInUsers();
        foreach (var user in users)
        {
            // Cancellation is checked only between users, so a user already being processed is
            // finished first.
            if (token.IsCancellationRequested)
                break;
            if (user.HasSchemaUpgraded == false)
                continue;
            try
            {
                // Each user gets a separate scope, so the read model and hub are resolved from
                // that user's scope. The scope is disposed at the end of the try block.
                using var scope = _scope.BeginUserLifetimeScope(user).BeginBackgroundServiceScope();
                var readModel = scope.Resolve<IReadModel>();
                // ExecuteJob is synchronous, so the query is completed by blocking on Result.
                var notification =
                    readModel.Query(new NotAcknowledgedConvertedCollaboratorNotificationsQuery()).Result;
                if (notification != null)
                {
                    var hub =
                        scope.Resolve<IHubContext<CollaboratorConvertedNotificationsHub,
                            ICollaboratorConvertedNotifications>>();
                    var model = new ConvertedCollaboratorNotification(notification.OwnerUserId,
                        notification.CollaboratorId, notification.DisplayName);
                    hub.Clients.User(user.UserId.ToString()).CollaboratorConverted(model);
                }
            }
            catch (Exception e)
            {
                base.Logger.LogError(e, $"Retry collaborator converted notification failed for user {user.UserId}");
            }
        }
    }
}
