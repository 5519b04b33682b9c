/*
 * Tracks which display-name aliases are in use by keeping one UsedAliasView per alias. A view is
 * created when an alias is assigned to a collaborator and removed when that assignment is reverted
 * or the alias is released. All three handlers build the same key by casting the alias to an
 * Id<User> and handing it to UsedCollaboratorAliases.By.ViewId.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Collaborators.Events;
using TaskManager.Domain.Collaborators.Events.CollaboratorRecovered;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.Domain.Collaborators.Events.CollaboratorDisplayNameReleased;
using TaskManager.EventSourcing;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class UsedCollaboratorAliasesObserver : UserDomainEventsObserver<UsedCollaboratorAliasesObserver>
{
    private readonly MaterializedViewProjectionWriter<UsedAliasView> _writer;

    public UsedCollaboratorAliasesObserver(UserProfile userProfile, MaterializedViewProjectionWriter<UsedAliasView> writer) : base(userProfile)
    {
        _writer = writer;
    }

    public void When(CollaboratorDisplayNameAssignedV2 displayNameAssigned)
    {
        var specification = UsedCollaboratorAliases.By.ViewId((Id<User>)displayNameAssigned.DisplayName.Alias);
        _writer.Initialize(
            specification,
            (v, e) =>
            {
                // The stored alias is lowercased, while the key above is built from the alias as
                // given.
                v.Alias = e.DisplayName.Alias.ToLower();
                v.CollaboratorUserId = e.CollaboratorUserId.Value;
            },
            displayNameAssigned);
    }

    public void Revert(CollaboratorDisplayNameAssignedV2 displayNameAssigned)
    {
        var specification = UsedCollaboratorAliases.By.ViewId((Id<User>)displayNameAssigned.DisplayName.Alias);
        // Reverting an assignment deletes the view just as a release does.
        _writer.Remove(specification, displayNameAssigned);
    }
    
    public void When(CollaboratorDisplayNameReleasedV2 displayNameReleased)
    {
        var specification = UsedCollaboratorAliases.By.ViewId((Id<User>)displayNameReleased.DisplayName.Alias);
        _writer.Remove(specification, displayNameReleased);
    }
}
