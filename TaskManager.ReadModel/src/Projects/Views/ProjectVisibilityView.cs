/*
 * Per-user materialized row holding a project's hidden flag. Unlike the project details view, its
 * ViewId is stored rather than derived.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.Projects.Views
{
    public class ProjectVisibilityView : IUserScopedView
    {
        public string ViewId { get; set; }
        public long Version { get; set; }
        public string OwnerUserId { get; set; }
        public string ProjectId { get; set; }
        public string RelatedIssueId { get; }
        public string RelatedUserId { get; }
        /// <summary>
        /// Only RelatedProjectId is computed. The other Related properties are get-only and have no
        /// value assigned here.
        /// </summary>
        public string RelatedProjectId => ProjectId;
        public string RelatedWorkgroupId { get; }
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }
        public bool IsHidden { get; set; }
    }
}
