/*
 * Value type for one user watching one issue, produced by the watcher query and grouped by
 * IssueId.
 */
using System;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.IssueWatchers.Queryable.Data
{
    internal struct IssueWatcher 
    {
        public string UserId { get; set; }
        public string IssueId { get; set; }
        public DateTime AddedDate { get; set; }
    }
}
