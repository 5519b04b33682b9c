using System.Collections.Generic;

using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Contexts;
using TaskManager.ReadModel.Inbox.Dto;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.IssuesManagementModes.Dto;
using TaskManager.ReadModel.IssueSummaries;
using TaskManager.ReadModel.PersistentNotifications;
using TaskManager.ReadModel.Projects.Models;
using TaskManager.ReadModel.Workgroups.Dto;
using TaskManager.ReadModel.WorkgroupContexts;

namespace TaskManager.Infrastructure.Synchronization.StateChanges;

/// <summary>
/// Full state payload sent to a client, tagged with the change id it reflects.
/// </summary>
public class StateModel
{
    public string ChangeId { get; set; }

    public State Data { get; set; }

    /// <summary>
    /// Each added or updated collection is paired with a list of deleted ids of the same kind, so a
    /// client can apply upserts and removals together.
    /// </summary>
    public class State
    {
        public IReadOnlyCollection<IssueDataWithListsAssignations> Issues { get; set; }

        public IReadOnlyCollection<string> DeletedIssuesIds { get; set; }

        public IReadOnlyCollection<WorkgroupIssueSectionAssignation> WorkgroupIssueSectionAssignations { get; set; }

        public IReadOnlyCollection<WorkgroupDetailsItem> Workgroups { get; set; }

        public IReadOnlyCollection<string> DeletedWorkgroupsIds { get; set; }

        /// <summary>
        /// A list rather than a collection, like the issue summaries, popular ids and persistent
        /// notifications, so order and indexing are kept for clients.
        /// </summary>
        public IReadOnlyList<CollaboratorData> Collaborators { get; set; }

        public IReadOnlyCollection<ContextListItem> Contexts { get; set; }

        public IReadOnlyCollection<string> DeletedContextsIds { get; set; }

        public IReadOnlyCollection<WorkgroupContextListItem> WorkgroupContexts { get; set; }

        public IReadOnlyCollection<string> DeletedWorkgroupContextsIds { get; set; }

        public IReadOnlyCollection<ProjectDetails> Projects { get; set; }

        public IReadOnlyCollection<string> DeletedProjectsIds { get; set; }

        /// <summary>
        /// Lists whose issue order changed, each carrying its name and the new order.
        /// </summary>
        public IReadOnlyCollection<IssuesListOrderedItems> ReorderedLists { get; set; }

        public IReadOnlyCollection<InboxItem> InboxItems { get; set; }

        public IReadOnlyCollection<string> DeletedInboxItemsIds { get; set; }

        public IReadOnlyList<IssueSummary> IssuesSummaries { get; set; }

        public IReadOnlyList<string> DeletedIssuesSummariesIds { get; set; }

        /// <summary>
        /// Indicates to some clients to refresh current extended data (collaborators, contexts, workgroups, etc).
        /// </summary>
        public bool EntitlementsChanged { get; set; }

        /// <summary>
        /// Set when user changed issues management mode (basic or advanced).
        /// </summary>
        public IssuesManagementModeDto IssuesManagementMode { get; set; }

        /// <summary>
        /// Total of issues being watched by user.
        /// When set, watched issues badge need to be recalculated.
        /// </summary>
        public int? WatchedIssuesCount { get; set; }

        /// <summary>
        /// List of most popular assignees user ids.
        /// When not <see langword="null" />, current list of most popular asignees need
        /// to be recalculated.
        /// </summary>
        public IReadOnlyList<string> MostPopularAssigneesUserIds { get; set; }

        /// <summary>
        /// List of most popular requesters user ids.
        /// When not <see langword="null" />, current list of most popular requesters need
        /// to be recalculated.
        /// </summary>
        public IReadOnlyList<string> MostPopularRequestersUserIds { get; set; }

        /// <summary>
        /// List of most popular workgroups ids.
        /// When not <see langword="null" />, current list of most popular workgroups need
        /// to be recalculated.
        /// </summary>
        public IReadOnlyList<string> MostPopularWorkgroupsIds { get; set; }

        public IReadOnlyList<PersistentNotification> PersistentNotifications { get; set; }

        public IReadOnlyList<string> DeletedPersistentNotificationsIds { get; set; }
    }

    /// <summary>
    /// Ordering for one named list; Issues is a lazy sequence and may be enumerated again when
    /// serialized.
    /// </summary>
    public class IssuesListOrderedItems
    {
        public string ListName { get; set; }

        public IEnumerable<IssueOrder> Issues { get; set; }
    }
}
