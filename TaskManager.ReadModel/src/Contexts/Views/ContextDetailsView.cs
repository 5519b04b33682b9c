/*
 * Materialized view row for one context owned by a user, holding its name, preset number, colour
 * and usage state, keyed by ContextId with a version counter.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Contexts.Views
{
    public class ContextDetailsView : IUserScopedView
    {
        public string ContextId { get; set; }

        public string OwnerUserId { get; set; }

        public string Name { get; set; }

        public int PresetNum { get; set; }

        public string Color { get; set; }

        public bool HasBeenUsed { get; set; }

        public DateTime? LastUsed { get; set; }
        
        /// <summary>
        /// ViewId returns ContextId, so the view key and the context id are always the same value.
        /// </summary>
        public string ViewId => ContextId;
        public long Version { get; set; }
        /// <summary>
        /// These Related properties are get-only with no initializer or constructor assignment, so
        /// each of them always reads null for this view.
        /// </summary>
        public string RelatedIssueId { get; }
        public string RelatedUserId { get; }
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId { get; }
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }
    }
}
