/*
 * User-scoped message with two init-only collections of collaborator strings: those to index and
 * those to remove from the index.
 */
namespace TaskManager.Common.Messaging
{
    public class UpdateCollaboratorsIndexMessage : UserScopedMessage
    {
        public IReadOnlyCollection<string> CollaboratorsToIndex { get; init; }
        public IReadOnlyCollection<string> CollaboratorsToRemoveFromIndex { get; init; }

        public UpdateCollaboratorsIndexMessage(string userId) : base(userId)
        {
        }
    }
}
