/*
 * Records per-user state changes under correlation tokens, and notifies listeners when a finished
 * change touched any view. A caller starts a change with RecordChangeForUser(Async), which stores
 * a new token. It passes that token to PopulateViewChanges while saving its DbContext, so that
 * view rows and editor devices are logged under the same change id. It then calls
 * MarkChangeFinished(Async) with the same token. The store is asked about changed views only after
 * the change is marked finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Synchronization.StateChanges.Model;
using TaskManager.Infrastructure.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace TaskManager.Infrastructure.Synchronization.StateChanges;

public partial class StateChangesLog
{
    private readonly IStateChangesDataStore _store;
    private readonly INotifyStateChanged _stateChangedNotifications;
    private readonly ILogger _logger;

    public StateChangesLog(
        IStateChangesDataStore store,
        INotifyStateChanged stateChangedNotifications,
        ILoggerFactory loggerFactory)
    {
        _store = store;
        _stateChangedNotifications = stateChangedNotifications;
        // Every message from this instance goes to the "StateSync.ChangeLog" category, whatever
        // type the factory would otherwise use.
        _logger = loggerFactory.CreateLogger("StateSync.ChangeLog");
    }

    public IStateChangeCorrelationToken RecordChangeForUser(Id<User> userId, string source)
    {
        // Blocks the calling thread until the async version completes, so it returns a token or
        // null just as that method does.
        return RecordChangeForUserAsync(userId, source).Result;
    }

    public async Task<IStateChangeCorrelationToken> RecordChangeForUserAsync(Id<User> userId, string source)
    {
        // An unknown user records nothing and gets a null token. The finishing methods accept that
        // null: the synchronous one returns early on it.
        if (userId == Id<User>.Unknown)
        {
            return null;
        }

        Log.RecordingChange(_logger, userId, source);

        // The token is "<userId value>:<generated id>", for example "42:abc" for user 42, so the
        // user is readable from the change id itself.
        IStateChangeCorrelationToken token = new StateChangeCorrelationToken($"{userId.Value}:{EntityIdentifiers.Generator.Next()}");

        await _store.AddChange(token, userId, source, DateTime.UtcNow);

        return token;
    }

    public void MarkChangeFinished(Id<User> userId, IStateChangeCorrelationToken token)
    {
        if (token is null)
        {
            return;
        }

        // Any exception is caught and logged inside the async method, so Wait here does not
        // surface store or notification failures.
        MarkChangeFinishedAsync(userId, token).Wait();
    }

    public async Task MarkChangeFinishedAsync(Id<User> userId, IStateChangeCorrelationToken token)
    {
        try
        {
            Log.MarkingChangeFinishedAsync(_logger, userId, token.Value);

            await _store.MarkChangeFinished(userId, token);

            // Notifies only if the store reports views logged under this token. A change that
            // saved no view rows finishes silently.
            if (await _store.HasChangedViews(token))
            {
                Log.NotifyingStateChanged(_logger, userId);

                await _stateChangedNotifications.NotifyStateChanged(userId);
            }
        }
        catch (Exception e)
        {
            Log.ErrorMarkingChangeFinished(_logger, e);
        }
    }

    /// <summary>
    /// Stages ChangedViewLogItem and ViewEditorDevice rows on the same context without saving them.
    /// They persist only when the caller's own SaveChanges runs, together with the views they
    /// describe.
    /// </summary>
    public static void PopulateViewChanges(
        IStateChangeCorrelationToken changeId,
        DbContext context,
        IReadOnlyDictionary<Type, ViewsChanges> viewChangesByType)
    {
        if (context.ChangeTracker.HasChanges())
        {
            var viewsDataStore = context.Set<ChangedViewLogItem>();
            var editorsDataStore = context.Set<ViewEditorDevice>();

            // A null map is treated as empty. View rows then default to HasExternalChange = true
            // and no editor devices are added.
            viewChangesByType ??= new Dictionary<Type, ViewsChanges>();

            // ToArray snapshots the tracked entries first, because the Add calls below add new
            // tracked entries while the loop runs.
            foreach (var entityEntry in context.ChangeTracker.Entries().ToArray())
            {
                var entity = entityEntry.Entity;

                if (entity is IView view
                    && entityEntry.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
                {
                    // Looks up by the runtime entity type. A missing entry leaves viewChanges
                    // null.
                    viewChangesByType.TryGetValue(entity.GetType(), out var viewChanges);

                    viewsDataStore.Add(
                        new ChangedViewLogItem
                        {
                            ChangeId = changeId.Value,
                            ViewId = view.ViewId,
                            ViewType = view.GetType().Name,
                            ChangeType = entityEntry.State switch
                            {
                                EntityState.Added => ChangeType.Add,
                                EntityState.Deleted => ChangeType.Delete,
                                _ => ChangeType.Update
                            },
                            HasExternalChange = viewChanges?.HasExternalChanges ?? true,
                            RelatedIssueId = view.RelatedIssueId,
                            RelatedUserId = view.RelatedUserId,
                            RelatedProjectId = view.RelatedProjectId,
                            RelatedWorkgroupId = view.RelatedWorkgroupId,
                            RelatedListName = view.RelatedListName,
                            RelatedInboxItemId = view.RelatedInboxItemId
                        });
                }
            }

            // Devices are grouped by the view types in the map, not by the tracked entities. A
            // type listed in the map gets device rows even if none of its views changed.
            foreach (var (viewType, viewChanges) in viewChangesByType)
            {
                // Null or empty device lists add no rows.
                if (viewChanges?.EditorsDeviceIds?.Any() is true)
                {
                    foreach (var editorDeviceId in viewChanges.EditorsDeviceIds)
                    {
                        editorsDataStore.Add(new ViewEditorDevice
                        {
                            ChangeId = changeId.Value,
                            ViewType = viewType.Name,
                            DeviceId = editorDeviceId.Value
                        });
                    }
                }
            }
        }
    }

    partial class Log
    {
        [LoggerMessage(0, LogLevel.Debug, "Recording change for user {userId} from {source}")]
        public static partial void RecordingChange(ILogger logger, Id<User> userId, string source);

        [LoggerMessage(1, LogLevel.Debug, "Marking change as finished for user {userId} with token {token}")]
        public static partial void MarkingChangeFinished(ILogger logger, Id<User> userId, string token);

        [LoggerMessage(2, LogLevel.Debug, "Marking change as finished asynchronously for user {userId} with token {token}")]
        public static partial void MarkingChangeFinishedAsync(ILogger logger, Id<User> userId, string token);

        [LoggerMessage(3, LogLevel.Debug, "Notifying state changed for user {userId}")]
        public static partial void NotifyingStateChanged(ILogger logger, Id<User> userId);

        [LoggerMessage(4, LogLevel.Error, "Error marking change as finished")]
        public static partial void ErrorMarkingChangeFinished(ILogger logger, Exception exception);
    }

    class StateChangeCorrelationToken : IStateChangeCorrelationToken
    {
        private readonly string _value;

        public StateChangeCorrelationToken(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }

        public string Value => _value;
    }
}
