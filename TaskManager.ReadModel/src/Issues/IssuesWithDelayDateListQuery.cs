/*
 * Returns ids of issues assigned to one user that have a delay date and are not deleted, read
 * synchronously from IssueDetailsView.
 */
namespace TaskManager.ReadModel.Issues
{
    using System.Collections.Generic;
    using System.Linq;
    using TaskManager.Common.ReadModel;
    using Views;

    public class IssuesWithDelayDateListQuery: IQuery<IEnumerable<string >>
    {
        private readonly string _userId;
        public IssuesWithDelayDateListQuery(string userId)
        {
            _userId = userId;
        }
        public IEnumerable<string> Execute(IMaterializedViewsReadContext context)
        {
            // ToList runs the query here, so the caller gets a materialized list rather than a
            // deferred query.
            return context.View<IssueDetailsView>()
                .Where(x => x.DelayDate != null && x.IsDeleted == false && x.AssigneeId == _userId)
                .Select(x => x.Id)
                .ToList();
        }
    }
}
