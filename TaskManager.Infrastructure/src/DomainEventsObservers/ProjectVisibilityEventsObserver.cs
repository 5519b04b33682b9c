/*
 * Keeps a read model recording whether each owner has hidden a project. Each row is keyed by the
 * project id and the owner's user id joined as one string. The creation event seeds a visible row,
 * and the hidden and visible events flip IsHidden on the same row.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Projects.Events;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class ProjectVisibilityEventsObserver: UserDomainEventsObserver<ProjectVisibilityEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<ProjectVisibilityView> _writer;

    public ProjectVisibilityEventsObserver(
        UserProfile userProfile,
        MaterializedViewProjectionWriter<ProjectVisibilityView> writer) : base(userProfile)
    {
        _writer = writer;
    }

    public void When(ProjectVisibilityCreatedV1 projectVisibilityCreated)
    {
        _writer.Initialize(
            new ProjectVisibilityViewByViewId(projectVisibilityCreated.ProjectId, projectVisibilityCreated.OwnerUserId),
            (view, @event) =>
            {
                // The stored ViewId comes from the same helper the specification uses, so later
                // Update lookups build an identical key.
                view.ViewId = ProjectVisibilityViewByViewId.CreateViewId(@event.ProjectId, @event.OwnerUserId);
                view.ProjectId = @event.ProjectId;
                view.OwnerUserId = @event.OwnerUserId;
                // A newly created row always starts visible; only ProjectHiddenV1 sets the flag.
                view.IsHidden = false;
            },
            projectVisibilityCreated
        );
    }

    public void When(ProjectMarkedAsVisibleV1 projectMarkedAsVisible)
    {
        _writer.Update(
            new ProjectVisibilityViewByViewId(projectMarkedAsVisible.ProjectId, projectMarkedAsVisible.OwnerUserId),
            (view, @event) =>
            {
                view.IsHidden = false;
            },
            projectMarkedAsVisible
        );
    }

    public void When(ProjectHiddenV1 projectHidden)
    {
        _writer.Update(
            new ProjectVisibilityViewByViewId(projectHidden.ProjectId, projectHidden.OwnerUserId),
            (view, @event) =>
            {
                view.IsHidden = true;
            },
            projectHidden
        );
    }

    /// <summary>
    /// Wraps the id-based specification so every handler here builds its lookup key the same way
    /// from the two ids.
    /// </summary>
    private class ProjectVisibilityViewByViewId : ViewByIdSpecification<ProjectVisibilityView>
    {
        public ProjectVisibilityViewByViewId(Id<Project> projectId, Id<User> ownerUserId)
            : base(CreateViewId(projectId, ownerUserId))
        {
        }

        public static string CreateViewId(Id<Project> projectId, Id<User> ownerUserId)
        {
            // For ids whose string forms are A and B the key is A:B, which is one key per project
            // and owner pair.
            return $"{projectId}:{ownerUserId}";
        }
    }
}
