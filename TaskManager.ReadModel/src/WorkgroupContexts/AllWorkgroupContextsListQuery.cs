/*
 * Lists the workgroup contexts owned by one user, ordered by workgroup id, then name, then context
 * id. Execute filters, sorts and projects in the view query and materializes the rows with
 * ToArray. Only after that does it map each row to a list item, so the timestamp conversion runs
 * on rows already loaded.
 */
using System.Linq;
using TaskManager.Common.Extensions.DateTime;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.WorkgroupContexts.Views;

namespace TaskManager.ReadModel.WorkgroupContexts
{
    public class AllWorkgroupContextsListQuery : IQuery<IEnumerable<WorkgroupContextListItem>>
    {
        private readonly string _userId;

        public AllWorkgroupContextsListQuery(string userId)
        {
            _userId = userId;
        }

        public IEnumerable<WorkgroupContextListItem> Execute(IMaterializedViewsReadContext context)
        {
            // The context id as the last sort key gives rows with equal workgroup and name a fixed
            // order.
            var workgroupContexts =
                context
                    .View<WorkgroupContextDetailsView>()
                    .Where(c => c.OwnerUserId == _userId)
                    .OrderBy(c => c.WorkgroupId)
                    .ThenBy(c => c.Name)
                    .ThenBy(c => c.WorkgroupContextId)
                    .Select(c => new
                    {
                        c.WorkgroupContextId,
                        c.WorkgroupId,
                        c.Color,
                        c.Name,
                        c.HasBeenUsed,
                        c.LastUsed,
                    })
                    .ToArray();

#pragma warning disable CA1305 // Specify IFormatProvider
            // The result is a deferred Select over the array, and a null LastUsed leaves
            // LastUsedTimeStamp null.
            return workgroupContexts.Select(
                c => new WorkgroupContextListItem
                {
                    Id = c.WorkgroupContextId,
                    WorkgroupId = c.WorkgroupId,
                    Color = c.Color,
                    Name = c.Name,
                    HasBeenUsed = c.HasBeenUsed,
                    LastUsedTimeStamp = c.LastUsed?.ToUnixTimestampInMilliseconds()
                });
#pragma warning restore CA1305 // Specify IFormatProvider
        }
    }
}
