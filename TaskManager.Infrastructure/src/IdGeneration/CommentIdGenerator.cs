/*
 * Registers comments as a kind whose ids come from the shared user-scoped ordered generator, built
 * from the owner's profile and an identifier source.
 */
using TaskManager.Domain.Issues.Comments;
using TaskManager.Application;
using TaskManager.Common.IdGeneration;

namespace TaskManager.Infrastructure.IdGeneration
{
    public class CommentIdGenerator: UserScopedOrderedIdGenerator<Comment>, IGenerateCommentId
    {
        public CommentIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) : base(owner, idGenerator)
        {
        }
    }
}
