/*
 * Lists one user's issues whose recurring cycle is due for a new occurrence. It joins issue
 * details that are not deleted with cycle details on the cycle id and projects each match to an
 * IssueWithCycle. ToList runs the query when Execute is called, so the caller gets a fully loaded
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Cycles;
using TaskManager.ReadModel.Issues.Models;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues
{
    public class CyclicIssuesListQuery : IQuery<IEnumerable<IssueWithCycle>>
    {
        private readonly DateTime _nowLocal;
        private readonly string _userId;

        public CyclicIssuesListQuery(DateTime nowLocal, string userId)
        {
            // The time must be local because it is compared directly with the cycle's
            // NextOccurrenceDate; a Utc or Unspecified kind fails this assertion.
            Assert.True<LocalDateTimeRequired>(nowLocal.Kind == DateTimeKind.Local, nowLocal.Kind);
            _nowLocal = nowLocal;
            _userId = userId;
        }

        public IEnumerable<IssueWithCycle> Execute(IMaterializedViewsReadContext readContext)
        {
            var issueCycles = readContext.View<IssueDetailsView>()
                                   .Where(x => x.IsDeleted == false)
                                   .Join(readContext.View<CycleDetailsView>(),
                                         issue => issue.CycleId,
                                         cycle => cycle.Id,
                                         (issue, cycle) => new { issue, cycle })
                                   .Where(
                                          x => x.issue.CycleId != null &&
                                               x.issue.IsDeleted == false &&
                                               (_nowLocal >= x.cycle.NextOccurrenceDate ||
                                                x.cycle.CurrentOccurrenceDate > x.cycle.IssueOccurrenceDate) &&
                                               (x.issue.RequesterId == _userId ||
                                                x.issue.AssigneeId == _userId &&
                                                x.issue.AssigneeInvitationId == null))
                                   .Select(x => new IssueWithCycle
                                   {
                                       IssueId = x.issue.Id,
                                       CycleId = x.issue.CycleId,
                                       NextOccurenceDate = x.cycle.NextOccurrenceDate,
                                       IssueOccurrenceDate = x.cycle.IssueOccurrenceDate,
                                       CurrentOccurrenceDate = x.cycle.CurrentOccurrenceDate
                                   })
                                   .ToList();

            return issueCycles;
        }
    }
}
