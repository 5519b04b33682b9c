/*
 * Adds numbered ids to the user-scoped base: each GenerateNext call takes the next number from the
 * injected generator and prefixes it with the owner's id.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.IdGeneration;

namespace TaskManager.Infrastructure.IdGeneration;
public abstract class UserScopedOrderedIdGenerator<T> : UserScopedIdGenerator, IGenerateEntityIdentifier<T>
    where T : IEntity
{
    private readonly IGenerateIdentifier _idGenerator;

    protected UserScopedOrderedIdGenerator(UserProfile owner, IGenerateIdentifier idGenerator) : base(owner)
    {
        _idGenerator = idGenerator;
    }

    public Id<T> GenerateNext()
    {
        // With owner 'u1' and a next number of 42, the id is 'u1:42'.
        return BuildUserOwnedId<T>(_idGenerator.Next().ToString());
    }
}
