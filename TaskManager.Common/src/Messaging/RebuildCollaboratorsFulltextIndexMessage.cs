/*
 * User-scoped message that carries only the user id, nothing else.
 */
namespace TaskManager.Common.Messaging;

public class RebuildCollaboratorsFulltextIndexMessage : UserScopedMessage
{
    public RebuildCollaboratorsFulltextIndexMessage(string userId) : base(userId)
    {
    }
}
