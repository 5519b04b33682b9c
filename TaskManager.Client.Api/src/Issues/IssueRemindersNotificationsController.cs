/*
 * Serves a user's issue reminder notifications over HTTP with two actions. Acknowledging works
 * directly on the materialized view: it finds the issue's active reminder view, stamps when it was
 * first seen, and saves it under a change token recorded for the user. It then publishes a message
 * that dismisses the matching balloon. Hiding goes through the command pipeline instead, sending a
 * deactivation command with the current user as editor.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Common.Messaging;
using TaskManager.Common.ReadModel;
using TaskManager.Domain;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;
using TaskManager.Infrastructure.PushNotifications.BalloonNotifications;
using TaskManager.Infrastructure.Synchronization.StateChanges;
using TaskManager.Infrastructure.Views;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.ReadModel.Issues.Models;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Client.Api.Issues;

[Route("issues/reminders/notifications")]
public class IssueRemindersNotificationsController : UserSpecificController
{
    private readonly IReadModel _readModel;
    private readonly IDispatchCommand _commands;
    private readonly IMaterializedViewsContext _context;
    private readonly IMaterializedViewsUnitOfWork _materializedViewsUnitOfWork;
    private readonly StateChangesLog _stateChangesLog;
    private readonly IPublishMessage _messageBus;

    public IssueRemindersNotificationsController(IReadModel readModel, IDispatchCommand commands,
        IMaterializedViewsContext context, IMaterializedViewsUnitOfWork materializedViewsUnitOfWork,
        StateChangesLog stateChangesLog, IPublishMessage messageBus)
    {
        _readModel = readModel;
        _commands = commands;
        _context = context;
        _materializedViewsUnitOfWork = materializedViewsUnitOfWork;
        _stateChangesLog = stateChangesLog;
        _messageBus = messageBus;
    }

    [HttpPut("{issueId}/acknowledge")]
    public ActionResult<IssueReminderNotification> AcknowledgeNotification(Id<Issue> issueId)
    {
        var set = _context.Set<IssueReminderNotificationView>();
        // Only a view that has been activated and not yet deactivated counts, and an issue with no
        // such view yields 404.
        var view = set.FirstOrDefault(x => x.IssueId == issueId.Value && x.DeactivatedAt.HasValue == false && x.ActivatedAt.HasValue);
        if (view == null)
        {
            return NotFound();
        }

        // SeenAt keeps its first value, so a repeated acknowledge still saves and dismisses but
        // leaves the original timestamp.
        if (view.SeenAt.HasValue == false)
        {
            view.SeenAt = ApplicationTime.UtcNow;
        }

        _context.Update(view);

        // The token is recorded before saving so that the save can carry it as its correlation
        // token. It is marked finished only after SaveChanges returns.
        var changeToken = _stateChangesLog.RecordChangeForUser(UserId, "issue-reminder-notification-controller");

        _materializedViewsUnitOfWork.SaveChanges(new MaterializedViewsChangeDescriptor()
        {
            CorrelationToken = changeToken
        });
        _stateChangesLog.MarkChangeFinished(UserId, changeToken);
        // The acknowledged reminder's balloon (data id = issue id) is dismissed, so it is not re-sent.
        _messageBus.Publish(new DismissBalloonNotificationByDataIdMessage(UserId, nameof(BalloonType.IssueReminder), issueId.Value));

        return NoContent();
    }

    [HttpPut("{issueId}/hide")]
    public async Task Deactivate(Id<Issue> issueId)
    {
        // Returns no body, and the outcome of deactivation is left to the command handler.
        await _commands.SendAsync(new DeactivateIssueReminder()
        {
            IssueId = issueId,
            EditorId = UserId
        });
    }
}
