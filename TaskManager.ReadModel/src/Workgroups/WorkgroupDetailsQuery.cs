/*
 * Fetches the details of one workgroup by passing a one-element id list to the multi-workgroup
 * details query and taking its first result, or null when it returns nothing.
 */
using System.Linq;
using System.Threading.Tasks;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Workgroups.Dto;

namespace TaskManager.ReadModel.Workgroups
{
   public class WorkgroupDetailsQuery: IAsyncQuery<WorkgroupDetailsItem>
   {
      readonly string _workgroupId;

      public WorkgroupDetailsQuery (string workgroupId)
      {
         _workgroupId = workgroupId;
      }

      public async Task<WorkgroupDetailsItem?> ExecuteAsync (IMaterializedViewsReadContext context)
      {
         var queryResult = await new WorkgroupsDetailsQuery(workgroupsIds: [_workgroupId])
                                .ExecuteAsync(context);

         return queryResult.FirstOrDefault();
      }
   }
}
