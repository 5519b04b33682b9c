/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging;

public class RebuildIssuesFulltextIndexMessage : UserScopedMessage
{
    public RebuildIssuesFulltextIndexMessage(string userId) : base(userId)
    {
    }
}
