/*
 * Registers checklist items as a kind whose ids come from the shared user-scoped ordered
 * generator, built from the owner's profile and an identifier source.
 */
using TaskManager.Domain.Issues.Checklists;
using TaskManager.Application;
using TaskManager.Common.IdGeneration;

namespace TaskManager.Infrastructure.IdGeneration
{
    public class ChecklistItemIdGenerator: UserScopedOrderedIdGenerator<ChecklistItem>, IGenerateChecklistItemId
    {
        public ChecklistItemIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) : base(owner, idGenerator)
        {
        }
    }
}
