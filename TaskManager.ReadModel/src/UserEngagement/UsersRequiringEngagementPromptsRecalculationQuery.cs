/*
 * Finds the users whose engagement prompt needs recalculating. SQL from the injected builder runs
 * through Dapper and is read fully into memory. Each row's local date is then derived from the
 * user's time zone, and a due test picks which user ids to return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Common.ReadModel;
using TimeZoneConverter;

namespace TaskManager.ReadModel.UserEngagement;

public class UsersRequiringEngagementPromptsRecalculationQuery : IQuery<IReadOnlyCollection<string>>
{
    public IReadOnlyCollection<string> Execute(IDbConnectionFactory dbConnectionFactory,
        IBuildEnabledUserEngagementPromptsQueryText recalculationQueryTextBuilder)
    {
        IEnumerable<PendingEngagementPrompt> toRecalculate;
        
        // The rows are copied into a list inside the using block, so they are all read before the
        // connection is disposed.
        using (var connection = dbConnectionFactory.Create())
        {
            var queryText = recalculationQueryTextBuilder.GetQueryText();
            toRecalculate = connection.Query<PendingEngagementPrompt>(queryText).ToList();
        }

        // Read once, so every user is judged against the same instant.
        var utcNow = ApplicationTime.UtcNow;
        
        // Filter out users that don't require prompt recalculation - this depends on user time-zone
        return toRecalculate.Select(x =>
            {
                // A null time zone leaves LocalToday null, which fails the filter below, so such
                // users are never returned.
                if (x.TimeZoneId != null)
                {
                    var timeZoneInfo = TZConvert.GetTimeZoneInfo(x.TimeZoneId);
                    // Converts the current UTC time into the user's zone and keeps only the
                    // user's local calendar date.
                    x.LocalToday = TimeZoneInfo.ConvertTimeFromUtc(utcNow, timeZoneInfo).Date;
                }

                return x;
            }).Where(x =>
            {
                // A row is due when it has no prompt date, when the prompt date has arrived and
                // the last recalculation was before local midnight, or when the user was active
                // after the last recalculation. Null comparisons are false, so a row with a prompt
                // date but no recalculation time is dropped. Example: today day 10, prompt day 9,
                // recalculated day 9 08:00 gives true; recalculated day 10 06:00 with no later
                // activity gives false.
                if (x.LocalToday.HasValue && x.UserLastActivityDate.HasValue &&
                    ((x.PromptDate.HasValue == false ||
                      (x.PromptDate <= x.LocalToday && x.PromptRecalculatedAt < x.LocalToday)) ||
                     (x.UserLastActivityDate > x.PromptRecalculatedAt)))
                {
                    return true;
                }

                return false;
            }).Select(x => x.UserId)
            .ToList();
    }

    /// <summary>
    /// LocalToday is set in Execute when TimeZoneId is present.
    /// </summary>
    public class PendingEngagementPrompt
    {
        public string UserId { get; protected set; }
        public DateTime? UserLastActivityDate { get; protected set; }
        public DateTime? PromptDate { get; protected set; }
        public DateTime? PromptRecalculatedAt { get; protected set; }
        public DateTime? LocalToday { get; set; }
        public string TimeZoneId { get; set; }
    }
}
