/*
 * Supplies the current time for the pending-reminders query as the user's local time, read from
 * IHandleUserLocalTime.LocalNow on every call, so no time is kept between queries.
 */
using System;
using TaskManager.Common.Date;
using TaskManager.ReadModel.Issues.Reminders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.ReadModel.Issues.Reminders
{
    public class PendingPendingRemindersQueryCurrentTimeProvider : IProvidePendingRemindersQueryCurrentTime
    {
        private readonly IHandleUserLocalTime _localTime;
        public PendingPendingRemindersQueryCurrentTimeProvider(IHandleUserLocalTime localTime)
        {
            _localTime = localTime;
        }

        public DateTime GetCurrentTime()
        {
            return _localTime.LocalNow;
        }
    }
}
