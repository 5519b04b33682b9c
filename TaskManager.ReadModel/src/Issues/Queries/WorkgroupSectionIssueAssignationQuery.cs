/*
 * For the given issue ids, loads each issue's workgroup section assignments together with its sort
 * position in that section's order list. Issues are narrowed to the selected ones that are not
 * locked. They are expanded into section assignments through the workgroup and section views, then
 * left-joined to order items on issue id and list name. The database query yields anonymous rows,
 * which are mapped to WorkgroupIssueSectionAssignation in memory.
 */
using TaskManager.Common.ReadModel;
using Microsoft.EntityFrameworkCore;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Projects.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.ReadModel.Issues.Queries;

public class WorkgroupSectionIssueAssignationQuery(
    IEnumerable<string> issuesIds) : IAsyncQuery<IReadOnlyCollection<WorkgroupIssueSectionAssignation>>
{
    /// <summary>
    /// The ids are snapshotted once, so later changes to the caller's sequence do not affect the
    /// query.
    /// </summary>
    private readonly string[] _issuesIds = issuesIds.ToArray();

    public async Task<IReadOnlyCollection<WorkgroupIssueSectionAssignation>> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        var workgroupView = readContext.View<WorkgroupView>();
        var workgroupSectionsView = readContext.View<WorkgroupSectionsView>();
        var workgroupSectionAssignationView = readContext.View<WorkgroupSectionIssueAssignationView>();
        var projectData = readContext.View<ProjectDetailsView>();

        // Nothing runs yet; these queries are composed here and executed together by ToListAsync
        // below.
        var issueDetailsView = readContext
            .View<IssueDetailsView>()
            .SelectedIssues(_issuesIds)
            .NotLockedIssues(projectData);

        var issueListAssignationsViews = issueDetailsView.SelectIssuesSectionAssignations(
            workgroupView,
            workgroupSectionsView,
            workgroupSectionAssignationView);

        var issuesOrderLists = readContext.View<IssueOrderListItemView>();

        // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left outer join. An
        // assignment with no matching order item still yields a row, with SortOrder 0. Both key
        // objects use the members IssueId and Section in the same order, so they form one
        // anonymous type that can be compared.
        var lists = await issueListAssignationsViews
           .GroupJoin(
                issuesOrderLists,
                isa => new
                {
                    isa.IssueId,
                    Section = isa.IssuesListName
                },
                io => new
                {
                    io.IssueId,
                    Section = io.ListName
                },
                (isa, iol) => new
                {
                    isa,
                    iol
                })
           .SelectMany(
                x => x.iol.DefaultIfEmpty(),
                (x, io) => new
                {
                    x.isa.IssueId,
                    x.isa.SectionId,
                    x.isa.WorkgroupId,
                    SectionAttachedAt = x.isa.AttachedAt,
                    SortOrder = io == null ? 0 : io.SortOrder
                })
           .ToListAsync();

        // This mapping runs in memory after the database query. An issue assigned to two sections
        // yields two entries.
        return lists.Select(x =>
                new WorkgroupIssueSectionAssignation(x.IssueId, x.WorkgroupId, x.SectionId, x.SortOrder,
                    x.SectionAttachedAt))
           .ToList();
    }
}
