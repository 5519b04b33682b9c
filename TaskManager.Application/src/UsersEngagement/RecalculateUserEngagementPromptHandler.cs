/*
 * Recomputes when a user's engagement prompt should next appear. It loads the user's engagement
 * record and their collaborator display name, then fetches one mobilization message per
 * notification channel. Those messages and the user clock are passed to the engagement record,
 * which is then saved with the command.
 */
using JetBrains.Annotations;
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Date;
using TaskManager.Common.Types;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.UsersEngagement;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.UsersEngagement;

[UsedImplicitly]
public class RecalculateUserEngagementPromptHandler : IHandleCommand<RecalculateUserEngagementPrompt>
{
    private readonly IHandleUserLocalTime _userClock;
    private readonly IUsersEngagementRepository _usersEngagement;
    private readonly ICollaboratorsRepository _collaborators;
    private readonly IUserMobilizationMessagePool _mobilizationMessages;

    public RecalculateUserEngagementPromptHandler(
        IHandleUserLocalTime userClock,
        IUsersEngagementRepository usersEngagement,
        ICollaboratorsRepository collaborators,
        IUserMobilizationMessagePool mobilizationMessages
    )
    {
        _userClock = userClock;
        _usersEngagement = usersEngagement;
        _collaborators = collaborators;
        _mobilizationMessages = mobilizationMessages;
    }

    public void Handle(RecalculateUserEngagementPrompt command)
    {
        Id<Domain.Users.User> userId = command.UserId;
        UserEngagement engagement = _usersEngagement.GetByUserId(userId);
        // Precondition: the user must have a collaborator, or dereferencing DisplayName throws
        // before anything is saved.
        ICollaboratorDisplayName userName = _collaborators.GetByUserId(userId).DisplayName;

        Dictionary<UserEngagementNotificationChannel, UserMobilizationMessage> mobilizationMessages = new();
        // Every value of the channel enum gets one entry, so a newly added channel is picked up
        // here without further changes.
        foreach (UserEngagementNotificationChannel channel in Enum.GetValues(typeof(UserEngagementNotificationChannel)))
        {
            mobilizationMessages.Add(channel, _mobilizationMessages.GetMobilizationMessage(userId, userName, channel));
        }

        engagement.RecalculatePromptDate(_userClock, mobilizationMessages);

        _usersEngagement.Save(engagement, command);
    }
}
