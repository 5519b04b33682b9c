/*
 * Turns tracked materialized-view changes into one IssuesChangedMessage per affected issue,
 * published on the message bus. Five view types are examined. For each one with external changes,
 * the ids of the issues involved are gathered, and the editors' device ids go into one shared set.
 * Issues whose details view was deleted get no message, and nothing is published unless at least
 * one examined view reported an external change.
 */
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Collections;
using TaskManager.Common.Messaging;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Synchronization.Effects.IssueDetails
{
    public class IssueDetailsEffectsBroadcaster : IBroadcastSynchronizationEffects
    {
        private readonly UserProfile _userProfile;
        private readonly IPublishMessage _messages;
        private readonly ITrackMaterializedViewChanges _materializedViewChangesTracker;
        private readonly IQueryable<IssueDetailsView> _issueDetails;
        
        public IssueDetailsEffectsBroadcaster(UserProfile userProfile,
            IPublishMessage messages,
            IMaterializedViewsReadContext materializedViewsReadContext,
            ITrackMaterializedViewChanges materializedViewChangesTracker)
        {
            _userProfile = userProfile;
            _messages = messages;
            _materializedViewChangesTracker = materializedViewChangesTracker;
            _issueDetails = materializedViewsReadContext.View<IssueDetailsView>();
        }

        public void Broadcast()
        {
            var changedViews = _materializedViewChangesTracker.GetChangesByViewType();
            
            // updaters holds editor devices from all examined views, changedOrDeleted holds the
            // issue ids to announce, and deleted holds only issues whose details view was deleted.
            HashSet<DeviceId> updaters = [];
            HashSet<string> changedOrDeleted = [];
            HashSet<string> deleted = [];
            var hasChanges = false;

            if (changedViews.TryGetValue(typeof(IssueDetailsView), out var issues))
            {
                if (issues.HasExternalChanges)
                {
                    hasChanges = true;
                    
                    foreach (var issue in issues.Changed.OfType<IssueDetailsView>())
                    {
                        changedOrDeleted.Add(issue.Id);
                    }
                    
                    // Deleted details go only into deleted, which later suppresses messages for
                    // those ids, even when another view marks the same issue.
                    foreach (var issue in issues.Deleted.OfType<IssueDetailsView>())
                    {
                        deleted.Add(issue.Id);
                    }    
                }

                // Editors of the first three view types are collected even when their changes are
                // not external; they only matter if some view sets hasChanges.
                foreach (var updater in issues.EditorsDeviceIds)
                {
                    updaters.Add(updater);
                }
            }
            
            if (changedViews.TryGetValue(typeof(IssueActivityStreamView), out var issuesActivities))
            {
                if (issuesActivities.HasExternalChanges)
                {
                    hasChanges = true;
                    
                    foreach (var activityStream in issuesActivities.Changed.OfType<IssueActivityStreamView>())
                    {
                        changedOrDeleted.Add(activityStream.IssueId);
                    }

                    // A deleted activity stream still marks its issue as changed.
                    foreach (var activityStream in issuesActivities.Deleted.OfType<IssueActivityStreamView>())
                    {
                        changedOrDeleted.Add(activityStream.IssueId);
                    }
                }

                foreach (var updater in issuesActivities.EditorsDeviceIds)
                {
                    updaters.Add(updater);
                }
            }
            
            if (changedViews.TryGetValue(typeof(IssuesLifecycleMonitorView), out var lifecycleViews))
            {
                if (lifecycleViews.HasExternalChanges)
                {
                    hasChanges = true;
                    
                    foreach (var lifecycle in lifecycleViews.Changed.OfType<IssuesLifecycleMonitorView>())
                    {
                        changedOrDeleted.Add(lifecycle.IssueId);
                    }

                    foreach (var lifecycle in lifecycleViews.Deleted.OfType<IssuesLifecycleMonitorView>())
                    {
                        changedOrDeleted.Add(lifecycle.IssueId);
                    }
                }

                foreach (var updater in lifecycleViews.EditorsDeviceIds)
                {
                    updaters.Add(updater);
                }
            }

            // Affected issues are found by querying the issue details view for a matching
            // AssigneeInvitationId; only changed invitations, not deleted ones, are considered.
            if (changedViews.TryGetValue(typeof(IssueAssigneeInvitationsView), out var assigneesInvitations) &&
                assigneesInvitations.HasExternalChanges)
            {
                var changedInvitations = assigneesInvitations.Changed
                    .OfType<IssueAssigneeInvitationsView>()
                    .Select(x => x.Id)
                    .ToArray();
                
                var affectedIssues = _issueDetails
                    .Where(x => changedInvitations.Contains(x.AssigneeInvitationId))
                    .Select(x => x.Id)
                    .ToArray();

                foreach (var issue in affectedIssues)
                {
                    changedOrDeleted.Add(issue);
                }

                // External invitation changes that match no issue neither set hasChanges nor add
                // their editors.
                if (affectedIssues.Any())
                {
                    hasChanges = true;
                    
                    foreach (var updater in assigneesInvitations.EditorsDeviceIds)
                    {
                        updaters.Add(updater);
                    }
                }
            }

            if (changedViews.TryGetValue(typeof(IssueAttachmentView), out var issueImagesAttachments) &&
                issueImagesAttachments.HasExternalChanges)
            {
                hasChanges = true;
                
                changedOrDeleted.AddMany(issueImagesAttachments.Changed
                    .OfType<IssueAttachmentView>()
                    .Select(x => x.IssueId));
                
                changedOrDeleted.AddMany(issueImagesAttachments.Deleted
                    .OfType<IssueAttachmentView>()
                    .Select(x => x.IssueId));
                
                updaters.AddMany(issueImagesAttachments.EditorsDeviceIds);
            }


            // Collected editors alone never cause a message.
            if (!hasChanges)
            {
                return;
            }

            // For example, details changed for A and deleted for B, plus activity changed for B
            // and C, give changedOrDeleted A, B, C and deleted B, so messages go out for A and C.
            foreach (var id in changedOrDeleted)
            {
                if (!deleted.Contains(id))
                {
                    // Every message carries the same editor list, gathered across all views, as a
                    // fresh copy.
                    _messages.Publish(new IssuesChangedMessage(id, _userProfile.UserId, updaters.ToList()));
                }
            }
        }
    }
}
