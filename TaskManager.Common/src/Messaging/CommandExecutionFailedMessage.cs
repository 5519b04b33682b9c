/*
 * User-scoped message carrying only the user id and no further data.
 */
namespace TaskManager.Common.Messaging
{
    public class CommandExecutionFailedMessage : UserScopedMessage
    {
        public CommandExecutionFailedMessage(string userId) : base(userId)
        {
        }
    }
}
