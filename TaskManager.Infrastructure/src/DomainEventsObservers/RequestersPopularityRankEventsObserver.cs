/*
 * Maintains a materialized view of the users that the profile's user has dealt with as requesters
 * or collaborators, with each view holding a user id and a LastUsageDate taken from the event's
 * OccuredAt. Apply first filters events down to those the profile's user performed, plus every
 * collaborator removal and restore, and only those reach base.Apply. The When handlers then
 * initialize or remove views through the shared writer. A set of removed collaborator ids, kept
 * for the life of the instance, makes later requester, issue and collaborator-added events for
 * those users be skipped until a restore event clears the id.
 */
using System.Linq.Expressions;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Collaborators.Events.CollaboratorAdded;
using TaskManager.Domain.Collaborators.Events.CollaboratorRecovered;
using TaskManager.Domain.Collaborators.Events.CollaboratorRemoved;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events.RequesterSet;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.Application;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class RequestersPopularityRankEventsObserver : UserDomainEventsObserver<RequestersPopularityRankEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<RequesterPopularityRankView> _writer;
    private readonly UserProfile _userProfile;
    /// <summary>
    /// Ids seen in CollaboratorRemovedV1 and not yet restored. For example, after user U is
    /// removed, an IssueCreatedV3 with requester U writes nothing until a CollaboratorRestoredV1
    /// for U arrives.
    /// </summary>
    private readonly HashSet<Id<User>> _removedCollaboratorsUsersIds;

    public RequestersPopularityRankEventsObserver(
        MaterializedViewProjectionWriter<RequesterPopularityRankView> writer,
        UserProfile userProfile) : base(userProfile)
    {
        _writer = writer;
        _userProfile = userProfile;
        _removedCollaboratorsUsersIds = [];
    }

    public void When(RequesterSetV2 requesterSet)
    {
        if (_removedCollaboratorsUsersIds.Contains(requesterSet.NewRequesterUserId))
            return;
        
        // The view is keyed by the new requester's id, so repeated requester events for the same
        // user target the same view.
        _writer.Initialize(
            new RequesterPopularityRankByViewId(requesterSet.NewRequesterUserId),
            (view, e) => 
            {
                view.UserId = e.NewRequesterUserId.Value;
                view.LastUsageDate = e.OccuredAt;
            },
            requesterSet);
    }
    
    // handle issue creation
    public void When(IssueCreatedV3 issueCreated)
    {
        if (_removedCollaboratorsUsersIds.Contains(issueCreated.RequesterId))
            return;

        // An issue where the profile's user names itself as requester leaves no view.
        if (issueCreated.RequesterId == _userProfile.UserId)
            return;

        var userId = (Id<User>)issueCreated.RequesterId.Value;
        _writer.Initialize(
            new RequesterPopularityRankByViewId(userId),
            (view, e) =>
            {
                view.UserId = e.RequesterId.Value;
                view.LastUsageDate = e.OccuredAt;
            },
            issueCreated);
    }

    public void When(CollaboratorAddedV1 collaboratorAdded)
    {
        if (_removedCollaboratorsUsersIds.Contains(collaboratorAdded.UserId))
            return;
        
        // Virtual users are left out of the rank.
        if (collaboratorAdded.IsVirtualUser)
            return;

        _writer.Initialize(
            new RequesterPopularityRankByViewId(collaboratorAdded.UserId),
            (view, e) =>
            {
                view.UserId = (string)e.UserId;
                view.LastUsageDate = e.OccuredAt;
            },
            collaboratorAdded);
    }

    public void When(CollaboratorRemovedV1 collaboratorRemoved)
    {
        // The view is removed and the id is recorded, so the guards in the other handlers skip
        // this user from now on.
        _writer.Remove(
            new RequesterPopularityRankByViewId(collaboratorRemoved.UserId),
            collaboratorRemoved);
        
        _removedCollaboratorsUsersIds.Add(collaboratorRemoved.UserId);
    }
    
    public void When(CollaboratorRestoredV1 collaboratorRestored)
    {
        // Restoring the profile's own user writes no view and returns before the id is taken out
        // of the removed set.
        if (collaboratorRestored.UserId == _userProfile.UserId)
            return;

        _writer.Initialize(
            new RequesterPopularityRankByViewId(collaboratorRestored.UserId),
            (view, e) =>
            {
                view.UserId = e.UserId.Value;
                view.LastUsageDate = e.OccuredAt;
            },
            collaboratorRestored);
        
        _removedCollaboratorsUsersIds.Remove(collaboratorRestored.UserId);
    }

    public override void Apply(IEvent @event, EventOrigin origin)
    {
        if (IsUserOwnAction(@event))
            base.Apply(@event, origin);
    }

    /// <summary>
    /// Decides which events pass Apply. Requester, issue and collaborator-added events pass only
    /// when their acting id (CollaboratorId, CreatorId, CreatorUserId) is the profile's user,
    /// removals and restores always pass, and any other event type never does.
    /// </summary>
    private bool IsUserOwnAction(IEvent @event)
    {
        return @event switch
        {
            RequesterSetV2 requesterSet => requesterSet.CollaboratorId == UserProfile.UserId,
            IssueCreatedV3 issueCreated => issueCreated.CreatorId == UserProfile.UserId,
            CollaboratorAddedV1 collaboratorAdded => collaboratorAdded.CreatorUserId == UserProfile.UserId, 
            CollaboratorRemovedV1 => true, 
            CollaboratorRestoredV1 => true, 
            _ => false,
        };
    }

    private class RequesterPopularityRankByViewId : EntityIdAsViewIdSpecification<User, RequesterPopularityRankView>
    {
        public RequesterPopularityRankByViewId(Id<User> entityId) : base(entityId)
        {
        }

        /// <summary>
        /// Matches views whose UserId equals the string value of _entityId.
        /// </summary>
        public override Expression<Func<RequesterPopularityRankView, bool>> Expression
            => view => view.UserId == _entityId.Value;
    }
}
