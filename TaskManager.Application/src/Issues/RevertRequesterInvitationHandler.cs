using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

/// <summary>
/// Handles the obsolete requester-invitation command by doing nothing.
/// </summary>
[Obsolete]
public class RevertRequesterInvitationHandler : IHandleCommand<RevertRequesterInvitation>
{

    public void Handle(RevertRequesterInvitation command)
    {
    }
}
