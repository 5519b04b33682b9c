/*
 * Pairs an issue's data with the lists it is attached to and the time it was received, with every
 * date written in ISO 8601 form.
 */
using System;
using System.Collections.Generic;

namespace TaskManager.ReadModel.Issues.Contract;

public class IssueDataWithListsAssignations
{
    public IssueData Data { get; set; }
    public IReadOnlyCollection<ListAssignation> AttachedToLists { get; set; }
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
    public DateTime? ReceivedAt { get; set; }

    public class ListAssignation
    {
        /// <summary>
        /// SpecifyKind relabels the value as UTC without shifting it, so 10:00 of unspecified kind
        /// stays 10:00 and is then written with a Z suffix; null stays null.
        /// </summary>
        public ListAssignation(string listName, int sortOrder, DateTime? attachedToListAt)
        {
            ListName = listName;
            SortOrder = sortOrder;
            AttachedToListAt = attachedToListAt == null
                ? null
                : DateTime.SpecifyKind(attachedToListAt.Value, DateTimeKind.Utc);
        }

        public string ListName { get; }
        public int SortOrder { get; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
        public DateTime? AttachedToListAt { get; }
    }
}
