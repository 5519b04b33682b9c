/*
 * Records, in event-sourced form, whether one user has hidden one project. One constructor applies
 * a creation event and the other rebuilds the entity from stored events and a stream version. Hide
 * and MarkAsVisible apply events, and the private When handlers set the fields from each event
 * type.
 */
using TaskManager.Common;
using TaskManager.Common.Types;
using TaskManager.Domain.Projects.Events;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Domain.Projects
{
    public class ProjectVisibility : EventSourcedEntity<ProjectVisibility>, IAggregateRoot
    {
        public override Id<ProjectVisibility> Id { get; protected set; }
        private Id<Project> ProjectId { get; set; }
        private Id<User> OwnerUserId { get; set; }
        /// <summary>
        /// Starts false, so a newly created entity is visible.
        /// </summary>
        private bool IsHidden { get; set; }

        public ProjectVisibility(Id<ProjectVisibility> id, Id<Project> projectId, Id<User> ownerUserId)
        {
            Apply(new ProjectVisibilityCreatedV1(id, projectId, ownerUserId));
        }

        public ProjectVisibility(IEnumerable<IEvent> domainEvents, int streamVersion) : base(domainEvents,
            streamVersion)
        {
        }

        private void When(ProjectVisibilityCreatedV1 projectVisibilityCreated)
        {
            Id = projectVisibilityCreated.Id;
            ProjectId = projectVisibilityCreated.ProjectId;
            OwnerUserId = projectVisibilityCreated.OwnerUserId;
        }
        
        /// <summary>
        /// Does nothing when the project is already hidden, so repeated calls raise only one event.
        /// The event carries the id, project and owner set at creation.
        /// </summary>
        public void Hide()
        {
            if (IsHidden)
                return;
            Apply(new ProjectHiddenV1(Id, ProjectId, OwnerUserId));
        }

        private void When(ProjectHiddenV1 projectHidden)
        {
            IsHidden = true;
        }
        
        /// <summary>
        /// Likewise, this does nothing unless the project is currently hidden.
        /// </summary>
        public void MarkAsVisible()
        {
            if (!IsHidden) return;
            Apply(new ProjectMarkedAsVisibleV1(Id, ProjectId, OwnerUserId));
        }

        private void When(ProjectMarkedAsVisibleV1 projectMarkedAsVisible)
        {
            IsHidden = false;
        }
    }
}
