/*
 * Gives the IssuePings stream an explicit name, set after the base constructor's pluralized one.
 */
using TaskManager.Domain.IssuePings;

namespace TaskManager.Local.Api.Infrastructure.EventsSourcing.Mappers;

sealed class IssuePingsStreamMapper : DefaultLocalEventStreamMapper<IssuePings> 
{
    public IssuePingsStreamMapper() { HasName("IssuePings"); }
}
