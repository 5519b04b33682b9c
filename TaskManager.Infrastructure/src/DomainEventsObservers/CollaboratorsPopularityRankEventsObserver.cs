/*
 * Maintains a popularity rank view per collaborator that records when the current user last used
 * them: delegating an issue, setting a designated acceptor, creating an issue for someone else, or
 * adding a collaborator. Apply passes on only events the current user performed. Each usage
 * handler skips removed ids, resolves converted ids, and initializes the view keyed by that id
 * with the event time. Conversion, removal and restore events update two in-memory collections, so
 * they must arrive before the usage events they should affect.
 */
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Collaborators.Events.CollaboratorAdded;
using TaskManager.Domain.Collaborators.Events.CollaboratorConvertedToReal;
using TaskManager.Domain.Collaborators.Events.CollaboratorRecovered;
using TaskManager.Domain.Collaborators.Events.CollaboratorRemoved;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations.Events;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events.IssueDelegated;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Collaborators.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class CollaboratorsPopularityRankEventsObserver : UserDomainEventsObserver<CollaboratorsPopularityRankEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<CollaboratorPopularityRankView> _writer;
    private readonly UserProfile                                                      _userProfile;
    private readonly IViewRepository<CollaboratorPopularityRankView>                  _popularityRanks;

    /// <summary>
    /// Maps a collaborator's original user id to the real user id it was converted to; only the
    /// conversion handler fills it, and every usage handler reads it.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<Id<User>, Id<User>> _convertedCollaborators = new();
    /// <summary>
    /// Ids of collaborators that were removed and not yet restored; usage events for these ids are
    /// ignored, so a removed collaborator does not reappear in the ranking.
    /// </summary>
    private readonly HashSet<Id<User>> _removedCollaboratorsUsersIds = [];

    public CollaboratorsPopularityRankEventsObserver(
        MaterializedViewProjectionWriter<CollaboratorPopularityRankView> writer,
        UserProfile userProfile,
        IViewRepository<CollaboratorPopularityRankView> popularityRanks) : base(userProfile)
    {
        _writer = writer;
        _userProfile = userProfile;
        _popularityRanks = popularityRanks;
    }

    public void When(IssueDelegatedV3 issueDelegated)
    {
        // The removed check uses the id as the event states it, before the conversion lookup
        // below.
        if (_removedCollaboratorsUsersIds.Contains(issueDelegated.AssigneeId)) return;

        var assigneeId = issueDelegated.AssigneeId;

        // Redirect to the real user when this id was converted earlier, e.g. an event naming
        // original id X, after X was converted to Y, writes Y's view.
        if (_convertedCollaborators.TryGetValue(assigneeId, out var realId))
            assigneeId = realId;

        _writer.Initialize(CollaboratorPopularityRankViews.By.ViewId(assigneeId),
            (CollaboratorPopularityRankView view, IssueDelegatedV3 e) =>
            {
                view.UserId = assigneeId;
                // Last usage comes from the event's OccuredAt, not from when the event is
                // processed.
                view.LastUsageDate = e.OccuredAt;
            }, issueDelegated);
    }

    public void When(DesignatedAcceptorSetV1 designatedAcceptorSet)
    {
        if (_removedCollaboratorsUsersIds.Contains(designatedAcceptorSet.DesignatedAcceptorUserId)) return;

        var assigneeId = designatedAcceptorSet.DesignatedAcceptorUserId;

        if (_convertedCollaborators.TryGetValue(assigneeId, out var realId))
            assigneeId = realId;

        _writer.Initialize(CollaboratorPopularityRankViews.By.ViewId(assigneeId),
            (CollaboratorPopularityRankView view, DesignatedAcceptorSetV1 e) =>
            {
                view.UserId = assigneeId;
                view.LastUsageDate = e.OccuredAt;
            }, designatedAcceptorSet);
    }

    public void When(IssueCreatedV3 issueCreated)
    {
        // Issues the user assigns to themselves are not counted as collaborator usage.
        if (issueCreated.AssigneeId == _userProfile.UserId) return;

        if (_removedCollaboratorsUsersIds.Contains(issueCreated.AssigneeId)) return;

        var assigneeId = issueCreated.AssigneeId;

        if (_convertedCollaborators.TryGetValue(assigneeId, out var realId))
            assigneeId = realId;

        _writer.Initialize(CollaboratorPopularityRankViews.By.ViewId(assigneeId),
            (CollaboratorPopularityRankView view, IssueCreatedV3 e) =>
            {
                view.UserId = assigneeId;
                view.LastUsageDate = e.OccuredAt;
            }, issueCreated);
    }

    public void When(CollaboratorAddedV1 collaboratorAdded)
    {
        if (_removedCollaboratorsUsersIds.Contains(collaboratorAdded.UserId)) return;

        var collaboratorUserId = collaboratorAdded.UserId;

        if (_convertedCollaborators.TryGetValue(collaboratorUserId, out var realId))
            collaboratorUserId = realId;

        _writer.Initialize(CollaboratorPopularityRankViews.By.ViewId(collaboratorUserId),
            (CollaboratorPopularityRankView view, CollaboratorAddedV1 e) =>
            {
                view.UserId = collaboratorUserId;
                view.LastUsageDate = e.OccuredAt;
            }, collaboratorAdded);
    }

    public void When(CollaboratorConvertedToRealV2 collaboratorConverted)
    {
        // AddOrUpdate stores the target whether or not the original id was already mapped, so
        // converting the same id again keeps the latest target.
        _convertedCollaborators.AddOrUpdate(collaboratorConverted.OriginalUserId.Value,
            _ => collaboratorConverted.TargetUserId.Value,
            (_, _) => collaboratorConverted.TargetUserId.Value
        );

        // A real user who is currently in the removed set gets no view, but the original's view is
        // still removed below.
        if (!_removedCollaboratorsUsersIds.Contains(collaboratorConverted.TargetUserId))
        {
            _writer.Initialize(CollaboratorPopularityRankViews.By.ViewId(collaboratorConverted.TargetUserId),
                (CollaboratorPopularityRankView convertedUserView, CollaboratorConvertedToRealV2 convertedEvent) =>
                {
                    convertedUserView.UserId = convertedEvent.TargetUserId;
                    // The last usage date is carried over from the original collaborator's view;
                    // if none is found it becomes null.
                    var originalUserPopularityRank = _popularityRanks.GetByViewId(
                        CollaboratorPopularityRankViews.By.ViewId(collaboratorConverted.OriginalUserId));
                    convertedUserView.LastUsageDate = originalUserPopularityRank?.LastUsageDate;
                },
                collaboratorConverted);
        }

        // The original id's view is dropped, so the same person is not ranked under both ids.
        _writer.Remove(CollaboratorPopularityRankViews.By.ViewId(collaboratorConverted.OriginalUserId),
            collaboratorConverted);
    }

    public void When(CollaboratorRemovedV1 collaboratorRemoved)
    {
        _writer.Remove(CollaboratorPopularityRankViews.By.ViewId(collaboratorRemoved.UserId), collaboratorRemoved);
        // Once the id is recorded, later usage events for it return early until a restore takes it
        // out again.
        _removedCollaboratorsUsersIds.Add(collaboratorRemoved.UserId);
    }

    public void When(CollaboratorRestoredV1 collaboratorRestored)
    {
        if (collaboratorRestored.UserId == _userProfile.UserId) return;

        // A restored collaborator is ranked again, with the restore time as its last usage.
        _writer.Initialize(CollaboratorPopularityRankViews.By.ViewId(collaboratorRestored.UserId),
            (CollaboratorPopularityRankView view, CollaboratorRestoredV1 e) =>
            {
                view.UserId = e.UserId;
                view.LastUsageDate = e.OccuredAt;
            }, collaboratorRestored);
        _removedCollaboratorsUsersIds.Remove(collaboratorRestored.UserId);
    }

    public override void Apply(IEvent @event, EventOrigin origin)
    {
        // Events performed by someone else stop here and never reach the base Apply.
        if (IsUserOwnAction(@event)) base.Apply(@event, origin);
    }

    private bool IsUserOwnAction(IEvent @event)
    {
        // The actor comes from the event's creator or delegator field; conversion, removal and
        // restore count as the user's own, and any other event type yields no actor and is
        // filtered out.
        var actorId = @event switch
        {
            IssueDelegatedV3 issueDelegated => issueDelegated.CollaboratorId,
            DesignatedAcceptorSetV1 designatedAcceptorSet => new Id<User>(designatedAcceptorSet.CorrelationId.CreatorUserId),
            IssueCreatedV3 issueCreated => issueCreated.CreatorId,
            CollaboratorAddedV1 collaboratorAdded => collaboratorAdded.CreatorUserId,
            CollaboratorConvertedToRealV2 => UserProfile.UserId,
            CollaboratorRemovedV1 => UserProfile.UserId,
            CollaboratorRestoredV1 => UserProfile.UserId,
            _ => default(Id<User>?)
        };

        return actorId == UserProfile.UserId;
    }
}
