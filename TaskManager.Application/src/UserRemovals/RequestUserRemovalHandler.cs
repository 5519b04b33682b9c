/*
 * Handles a removal request by loading the user's pending-removal requests, recording the new
 * request with its time, and saving them together with the command.
 */
using JetBrains.Annotations;
using TaskManager.Domain.UserRemovals;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UserRemovals;

[UsedImplicitly]
public class RequestUserRemovalHandler : IHandleCommand<RequestUserRemoval>
{
    private readonly IUserRemovalRequestsRepository _userRemovalRequests;
    private readonly UserProfile _userProfile;

    public RequestUserRemovalHandler(
        IUserRemovalRequestsRepository userRemovalRequests,
        UserProfile userProfile
    )
    {
        _userRemovalRequests = userRemovalRequests;
        _userProfile = userProfile;
    }

    public void Handle(RequestUserRemoval command)
    {
        // A user may only request their own removal; any other id returns quietly, with nothing
        // loaded and nothing saved.
        if (command.RemovingUserId != _userProfile.UserId) return;

        var pendingRequests = _userRemovalRequests.GetForUser(command.RemovingUserId);
        pendingRequests.RequestUserRemoval(command.RemovingUserId, command.RequestedAt);
        _userRemovalRequests.Save(pendingRequests, command);
    }
}
