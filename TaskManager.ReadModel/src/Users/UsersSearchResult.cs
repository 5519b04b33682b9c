/*
 * One page of user search results, with its index, the total match count and an invite flag.
 */
using System.Collections.Generic;

namespace TaskManager.ReadModel.Users;

public class UsersSearchResult
{
    public IEnumerable<UserData> Results { get; set; }
    public int PageIndex { get; set; }
    public int TotalItems { get; set; }
    public bool CanInvite { get; set; }
}
