/*
 * Declares a parameterless factory for IUsersInvitationsContext instances.
 */
namespace TaskManager.Infrastructure.UsersInvitations;

public interface ICreateUsersInvitationsContext
{
    IUsersInvitationsContext Create();
}
