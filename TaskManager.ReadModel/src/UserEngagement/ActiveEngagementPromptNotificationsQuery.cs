/*
 * Describes a read of engagement prompt notifications up to a given date, together with the flat
 * row shape that such a read maps to.
 */
using System;
using System.Collections.Generic;
using Dapper;
using TaskManager.Common;
using TaskManager.Common.DataAccess;
using TaskManager.Common.ReadModel;
using TaskManager.Common.Types;
using TimeZoneConverter;
using DateOnly = TaskManager.Common.Types.DateOnly;

namespace TaskManager.ReadModel.UserEngagement;

public class ActiveEngagementPromptNotificationsQuery : IQuery<IReadOnlyCollection<ActiveEngagementPromptNotification>>
{
    
    /// <summary>
    /// Latest notification date of interest, fixed when the query is built.
    /// </summary>
    readonly DateOnly _maxNotificationDate;
    
    public ActiveEngagementPromptNotificationsQuery(DateOnly maxNotificationDate)
    {
        _maxNotificationDate = maxNotificationDate;   
    }

    /// <summary>
    /// Flat row for Dapper, which maps result columns to properties by name. Beside the
    /// notification fields it carries the user's local current time and time zone id.
    /// </summary>
    public class ActiveEngagementPromptNotificationRow
    {
        public string UserId { get; set; }
        public DateTime NotificationDate { get; set; }
        public DateTime NotificationDateTime { set; get; }
        public string? Category { set; get; }
        public string? MessageReference { set; get; }
        public string? MessageVariant { set; get; }
        public DateTime LocalNow { get; set; }
        public string? TimeZoneId { get; set; }
    }
}
