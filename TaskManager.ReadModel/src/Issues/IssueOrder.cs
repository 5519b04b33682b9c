/*
 * Plain holder that pairs an issue id with its integer sort position.
 */
using Newtonsoft.Json;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues
{
    public class IssueOrder
    {
        public string Id { get; set; }
        public int SortOrder { get; set; }
    }
}
