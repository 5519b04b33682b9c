/*
 * Maps the Cycle stream with the default local settings and links each concrete cycle class to the
 * discriminator string stored in its CycleType value.
 */
using TaskManager.Domain.Cycles;
using TaskManager.EventSourcing.Store;

namespace TaskManager.Local.Api.Infrastructure.EventsSourcing.Mappers;

sealed class CycleEventStreamMapper : DefaultLocalEventStreamMapper<Cycle>
{
    public CycleEventStreamMapper()
    {
        MapDerivedTypes(x => x.CycleType, derivedTypes =>
        {
            derivedTypes
                .Map<WeeklyCycle>("WEEKLY")
                .Map<MonthlyCycle>("MONTHLY")
                .Map<YearlyCycle>("YEARLY")
                .Map<DailyCycle>("DAILY");
        });
    }
}
