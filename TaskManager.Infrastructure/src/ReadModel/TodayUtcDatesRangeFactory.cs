/*
 * Builds the UTC range for the user's current local day, from local midnight today to local
 * midnight tomorrow, with each bound converted by the user's time service.
 */
using System;
using TaskManager.Common.Date;
using TaskManager.ReadModel;

namespace TaskManager.Infrastructure.ReadModel
{
    public class TodayUtcDatesRangeFactory : ICreateTodayUtcDatesRange
    {
        public DatesRange Create(IHandleUserLocalTime userTimeService)
        {
            // The Kind is reset to Unspecified so the midnights passed to AdjustToUtc carry no
            // Local or Utc marking.
            var localNow = DateTime.SpecifyKind(userTimeService.LocalNow, DateTimeKind.Unspecified);
            var localToday = localNow.Date;
            var localTomorrow = localNow.Date.AddDays(1);

            return new DatesRange(userTimeService.AdjustToUtc(localToday), userTimeService.AdjustToUtc(localTomorrow));
        }
    }
}
