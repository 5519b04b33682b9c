/*
 * User-scoped message with two init-only collections of issue strings, to index and to remove.
 */
namespace TaskManager.Common.Messaging
{
    public class UpdateIssuesIndexMessage : UserScopedMessage
    {
        public IReadOnlyCollection<string> IssuesToIndex { get; init; }
        public IReadOnlyCollection<string> IssuesToRemoveFromIndex { get; init; }

        public UpdateIssuesIndexMessage(string userId) : base(userId)
        {
        }
    }
}
