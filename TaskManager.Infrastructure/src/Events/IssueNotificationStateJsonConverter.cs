/*
 * Writes IssueNotificationState as its enum member name and reads it back from that name. It
 * matches only the exact type, so a nullable IssueNotificationState is not handled by this
 * converter.
 */
namespace TaskManager.Infrastructure.Events
{
    using System;
    using Domain.IssueNotifications;
    using Newtonsoft.Json.Converters;

    public class IssueNotificationStateJsonConverter : StringEnumConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(IssueNotificationState);
    }
}
