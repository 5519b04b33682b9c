/*
 * Makes workgroup section ids from the injected generator's next number alone, with no owner
 * prefix or type suffix.
 */
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Infrastructure.IdGeneration;

public class WorkgroupSectionIdGenerator : IGenerateWorkgroupSectionId
{
    private readonly IGenerateIdentifier _idGenerator;

    public WorkgroupSectionIdGenerator(IGenerateIdentifier idGenerator)
    {
        _idGenerator = idGenerator;
    }

    public Id<WorkgroupSection> GenerateNext()
    {
        // A next number of 42 yields the id '42', so uniqueness depends only on the injected
        // generator.
        return new Id<WorkgroupSection>(_idGenerator.Next().ToString());
    }
}
