/*
 * One page of contact search results together with its page index and a total item count.
 */
using System.Collections.Generic;

namespace TaskManager.ReadModel.Contacts
{
    public class ContactsSearchResult
    {
        public IEnumerable<IContact> Results { get; set; }
        public int PageIndex { get; set; }
        public int TotalItems { get; set; }
    }
}
