/*
 * Builds today's UTC date range from a service that handles the user's local time.
 */
using TaskManager.Common.Date;

namespace TaskManager.ReadModel;

public interface ICreateTodayUtcDatesRange
{
    DatesRange Create(IHandleUserLocalTime userTimeService);
}
