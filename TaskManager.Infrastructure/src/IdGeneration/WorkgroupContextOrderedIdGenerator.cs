/*
 * Makes workgroup context ids from the injected generator's next number alone, with no owner
 * prefix or suffix added.
 */
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.WorkgroupContexts;

namespace TaskManager.Infrastructure.IdGeneration;

public class WorkgroupContextOrderedIdGenerator : IGenerateWorkgroupContextId
{
    private readonly IGenerateIdentifier _idGenerator;

    public WorkgroupContextOrderedIdGenerator(IGenerateIdentifier idGenerator)
    {
        _idGenerator = idGenerator;
    }

    public Id<WorkgroupContext> GenerateNext()
    {
        // A next number of 42 gives the id '42', so uniqueness rests only on the injected
        // generator.
        return new Id<WorkgroupContext>(_idGenerator.Next().ToString());
    }
}
