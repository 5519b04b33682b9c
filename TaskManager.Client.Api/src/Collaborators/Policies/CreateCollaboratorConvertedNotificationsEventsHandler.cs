/*
 * Handles the event that converts a collaborator to a real user by creating a
 * collaborator-converted notification for the current user. It does so only when the notification
 * view has no row for that collaborator yet. The command is sent synchronously.
 */
using System.Linq;
using TaskManager.Application;
using TaskManager.Application.UserNotifications.CollaboratorConverted;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Collaborators.Events.CollaboratorConvertedToReal;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Client.Api.Collaborators.Policies;

public class CreateCollaboratorConvertedNotificationsEventsHandler
    : IHandleDomainEvent<CollaboratorConvertedToRealV2>
{
    private readonly IDispatchCommand                                    _commands;
    private readonly UserProfile                                         _user;
    private readonly IQueryable<CollaboratorConvertedNotificationView>   _collaboratorConvertedNotifications;

    public CreateCollaboratorConvertedNotificationsEventsHandler(
        IDispatchCommand             commands,
        IMaterializedViewsReadContext views,
        UserProfile                  user)
    {
        _commands = commands;
        _user     = user;

        _collaboratorConvertedNotifications = views.View<CollaboratorConvertedNotificationView>();
    }

    public void Handle(CollaboratorConvertedToRealV2 domainEvent)
    {
        var collaboratorId = domainEvent.CollaboratorId;

        // Matches on the raw id value; an existing row means no command is sent, so a repeated
        // event does not add a second notification.
        var e = _collaboratorConvertedNotifications.FirstOrDefault(x => x.CollaboratorId == collaboratorId.Value);

        if (e is null)
        {
            // Wait blocks the synchronous Handle until the command finishes, and a failure
            // surfaces here as an AggregateException. The owner comes from the injected current
            // user, not from the event.
            _commands.SendAsync(
                new CreateCollaboratorConvertedNotification
                {
                    CollaboratorId = collaboratorId,
                    OwnerUserId    = _user.UserId,
                }).Wait();
        }
    }

    public string HandlerType => nameof(CreateCollaboratorConvertedNotificationsEventsHandler);
}
