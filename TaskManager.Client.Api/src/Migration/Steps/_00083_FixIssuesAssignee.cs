/*
 * Aligns the assignee in the issue and project read views with the issue aggregate. It covers
 * issues whose view has an assignee invitation and an assignee different from the requester. For
 * each such view it loads the issue from the repository, skips it when none is found, and copies
 * the aggregate's assignee into the issue view. It does the same for every ProjectDetailsView
 * whose IssueId matches. Changes are made on the tracked view objects of the injected context.
 */
using System.Linq;
using TaskManager.Application;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.Client.Api.Migration.Steps
{
    public class _00083_FixIssuesAssignee : IMigrationStep
    {
        private readonly IMaterializedViewsContext _context;
        private readonly IIssuesRepository _issues;
        private readonly UserProfile _userProfile;

        public _00083_FixIssuesAssignee(
            IMaterializedViewsContext context,
            IIssuesRepository issues,
            UserProfile userProfile)
        {
            _context = context;
            _issues = issues;
            _userProfile = userProfile;
        }

        /// <summary>
        /// ToList loads every matching issue view before the loop, and one repository read follows
        /// per view.
        /// </summary>
        public void Migrate(ApplicationInfo applicationInfo)
        {
            // Fix the issues assigned to others via invitation
            var issueViews = _context.Set<IssueDetailsView>().Where(x =>
                    x.AssigneeInvitationId != null
                    && x.AssigneeId != x.RequesterId /* Don't fix the 'left' issues requested by others */)
                .ToList();

            foreach (var issueView in issueViews)
            {
                // A view whose issue the repository cannot find is skipped, leaving its views
                // unchanged.
                var issue = _issues.GetById(new Id<Issue>(issueView.Id));
                if (issue == null)
                {
                    continue;
                }

                // Value assumes the loaded issue has an assignee. This id is the one written into
                // both kinds of view.
                var assignee = issue.AssigneeId.Value;

                if (issueView.AssigneeId != assignee)
                {
                    issueView.AssigneeId = assignee;
                }

                // Update Projects as well
                var projectViews = _context.Set<ProjectDetailsView>().Where(x =>
                        x.IssueId == issueView.Id)
                    .ToList();

                // Project views are queried once per issue, and a view is written only when its
                // assignee differs.
                foreach (var projectView in projectViews)
                {
                    if (projectView.AssigneeId != assignee)
                    {
                        projectView.AssigneeId = assignee;
                    }
                }
            }
        }
    }
}
