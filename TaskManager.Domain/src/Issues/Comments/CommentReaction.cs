/*
 * Pairs a reaction type with the user who gave it; both values are set once by the constructor and
 * have no setters.
 */
using TaskManager.Common;
using TaskManager.Domain.Reactions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Comments
{
    /// <summary>
    /// One user's reaction to a comment.
    /// </summary>
    public class CommentReaction
    {
        public CommentReaction(ReactionType reaction, Id<User> userId)
        {
            Reaction = reaction;
            UserId = userId;
        }

        public ReactionType Reaction { get; }
        public Id<User> UserId { get; }
    }
}
