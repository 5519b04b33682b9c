/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging
{
    public class ReindexIssuesMessage : UserScopedMessage
    {
        public ReindexIssuesMessage(string userId) : base(userId)
        {
        }
    }
}
