namespace TaskManager.ReadModel.Issues.Views
{
    using TaskManager.Common.ReadModel;
    using Models.Activities;

    /// <summary>
    /// Records a collaborator user within an owning user's scope; the collaborator id serves as
    /// both identity and related user.
    /// </summary>
    public class IgnoredIssuesCollaboratorsView : IUserScopedView, IEventsBasedView
    {
        /// <summary>
        /// The private setter means no outside code can assign this through the property.
        /// </summary>
        public string CollaboratorUserId { get; private set; }
       
        public string ViewId => CollaboratorUserId;

        public long Version { get; set; }
        
        /// <summary>
        /// Getter-only and never assigned, so these stay null.
        /// </summary>
        public string RelatedIssueId { get; }
        public string RelatedUserId => CollaboratorUserId;
        public string RelatedProjectId { get; }
        public string RelatedWorkgroupId { get; }
        public string RelatedListName { get; }
        public string RelatedInboxItemId { get; }
        public string OwnerUserId { get; set; }
    }
}
