/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging
{
    public class ReindexCollaboratorsMessage : UserScopedMessage
    {
        public ReindexCollaboratorsMessage(string userId) : base(userId)
        {
        }
    }
}
