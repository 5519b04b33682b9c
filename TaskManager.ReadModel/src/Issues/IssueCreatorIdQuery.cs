/*
 * Reads the creator user id of an issue from the view typed as IIssueWithCreatorIdView and returns
 * null when no issue has that id.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues
{
    public class IssueCreatorIdQuery : IAsyncQuery<string>
    {
        private readonly string _issueId;

        public IssueCreatorIdQuery(string issueId)
        {
            _issueId = issueId;
        }


        async public Task<string> ExecuteAsync(IMaterializedViewsReadContext readContext)
        {
            // FirstOrDefaultAsync does not fail when rows are duplicated; the first matching row
            // wins.
            return await readContext.View<IIssueWithCreatorIdView>().Where(x => x.Id == _issueId)
                                    .Select(x => x.CreatorId)
                                    .FirstOrDefaultAsync();
        }
    }
}
