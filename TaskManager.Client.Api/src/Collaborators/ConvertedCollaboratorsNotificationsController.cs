/*
 * Serves HTTP endpoints under collaborators/converted/notifications that act on
 * converted-collaborator notifications for the current user, whose UserId comes from the
 * UserSpecificController base. Acknowledging edits the notification view directly and saves it
 * through the materialized-views unit of work, wrapped in a change recorded for the user in the
 * state-changes log. Dismissing goes through the command dispatcher instead and touches no view
 * here.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.UserNotifications.CollaboratorConverted;
using TaskManager.Client.Api.Collaborators.Models;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.Synchronization.StateChanges;
using TaskManager.Infrastructure.Views;

namespace TaskManager.Client.Api.Collaborators;

[Route("collaborators/converted/notifications")]
public class ConvertedCollaboratorsNotificationsController : UserSpecificController
{
    /// <summary>
    /// Only Dismiss uses the dispatcher; the other three dependencies serve only
    /// AcknowledgeNotification.
    /// </summary>
    private readonly IDispatchCommand _commands;
    private readonly IMaterializedViewsContext _context;
    private readonly IMaterializedViewsUnitOfWork _materializedViewsUnitOfWork;
    private readonly StateChangesLog _stateChangesLog;

    public ConvertedCollaboratorsNotificationsController(
        IDispatchCommand commands,
        IMaterializedViewsContext context,
        IMaterializedViewsUnitOfWork materializedViewsUnitOfWork,
        StateChangesLog stateChangesLog)
    {
        _commands = commands;
        _context = context;
        _materializedViewsUnitOfWork = materializedViewsUnitOfWork;
        _stateChangesLog = stateChangesLog;
    }

    [HttpPut("{collaboratorId}/acknowledge")]
    public async Task<ActionResult> AcknowledgeNotification(Id<Collaborator> collaboratorId)
    {
        // The view is matched on collaborator id alone, and the first match is used; with no match
        // FirstOrDefault yields null, which becomes 404.
        var notification = _context.Set<CollaboratorConvertedNotificationView>()
            .FirstOrDefault(x => x.CollaboratorId == collaboratorId.Value);

        if (notification == null)
            return NotFound();

        // SeenAt keeps the first acknowledgement time; repeat calls leave it unchanged but still
        // save and record a change.
        if (!notification.SeenAt.HasValue)
        {
            notification.SeenAt = ApplicationTime.UtcNow;
        }

        // Marks the view as modified in the context so the unit of work's save writes it,
        // including when SeenAt was already set.
        _context.Update(notification);
    
        // The change is recorded before saving so the correlation token can be attached to the
        // saved view changes.
        var changeCorrelationToken = await _stateChangesLog.RecordChangeForUserAsync(UserId, "converted-collaborator-notification-controller");
        _materializedViewsUnitOfWork.SaveChanges(new MaterializedViewsChangeDescriptor
                                                     {
                                                         CorrelationToken = changeCorrelationToken
                                                     });
        // Marked finished only after a successful save; if SaveChanges throws, the change stays
        // recorded but never finished.
        await _stateChangesLog.MarkChangeFinishedAsync(UserId, changeCorrelationToken);

        // Answers 204 with no body.
        return NoContent();
    }


    [HttpPut("dismiss")]
    public async Task Dismiss(DismissCollaboratorConvertedNotificationModel model)
    {
        // The owner is taken from the current user rather than from the model, and the action
        // returns no explicit result.
        await _commands.SendAsync(new DismissCollaboratorConvertedNotification
        {
            OwnerUserId = UserId,
            CollaboratorId = model.CollaboratorId,
        });
    }
}
