/*
 * Loads one user's issue management mode state from the user-scoped view and copies it into a DTO,
 * returning null when the user has no row.
 */
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.IssuesManagementModes.Dto;
using TaskManager.ReadModel.IssuesManagementModes.Views;

namespace TaskManager.ReadModel.IssuesManagementModes
{
    public class IssuesManagementModeQuery: IAsyncQuery<IssuesManagementModeDto>
    {
        private readonly string _userId;

        public IssuesManagementModeQuery(string userId)
        {
            _userId = userId;
        }

        async public Task<IssuesManagementModeDto> ExecuteAsync(IMaterializedViewsReadContext context)
        {
            // SingleOrDefaultAsync throws if several rows share this owner id; the view uses
            // OwnerUserId as its ViewId, so one row per user is expected.
            IssuesManagementModeView result = await context.View<IssuesManagementModeView>()
                                                     .SingleOrDefaultAsync(x => x.OwnerUserId == _userId);

            if (result == null)
                return null;

            return new IssuesManagementModeDto
            {
                CurrentManagementMode = result.CurrentManagementMode,
                IsManagementModeChangePending = result.IsManagementModeChangePending,
                PendingManagementMode = result.PendingManagementMode
            };
        }
    }
}
