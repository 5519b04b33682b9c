/*
 * Creates an IPushCommandToRemoteStream for one UserProfile.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Commands;

public interface ICreateCommandToRemoteStreamPushService
{
    IPushCommandToRemoteStream CreateForUser(UserProfile userProfile);
}
