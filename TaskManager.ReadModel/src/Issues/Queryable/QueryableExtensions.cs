/*
 * Extension-method forms of the Queryable helpers for issues, so they can be chained off an issues
 * queryable or a read context. Each method passes its arguments to Queryable in the same order and
 * adds nothing of its own.
 */
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Projects.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.ReadModel.Issues.Queryable;

/// <summary>
/// The queryables of <see cref="Queryable"/> called on their first argument.
/// </summary>
internal static class QueryableExtensions
{
    /// <summary>
    /// The project details are passed along as the second argument.
    /// </summary>
    internal static IQueryable<IssueDetailsView> NotLockedIssues(this IQueryable<IssueDetailsView> issues,
        IQueryable<ProjectDetailsView> projectDetails)
        => Queryable.NotLockedIssues(issues, projectDetails);

    internal static IQueryable<IssueDetailsView> SelectedIssues(this IQueryable<IssueDetailsView> issues,
        string[] issuesIds)
        => Queryable.SelectedIssues(issues, issuesIds);

    /// <summary>
    /// The workgroups, sections and section assignations follow the issues unchanged.
    /// </summary>
    internal static IQueryable<WorkgroupIssueSectionAssignationData> SelectIssuesSectionAssignations(
        this IQueryable<IssueDetailsView> issues, IQueryable<WorkgroupView> workgroups,
        IQueryable<WorkgroupSectionsView> sections, IQueryable<WorkgroupSectionIssueAssignationView> sectionAssignations)
        => Queryable.SelectIssuesSectionAssignations(issues, workgroups, sections, sectionAssignations);

    /// <summary>
    /// Takes one workgroup id and a set of issue ids, and yields list assignations rather than
    /// issue rows.
    /// </summary>
    internal static IQueryable<IssueListAssignation> SelectedWorkgroupIssues(this IQueryable<IssueDetailsView> issues,
        string workgroupId, string[] issuesIds)
        => Queryable.SelectedWorkgroupIssues(issues, workgroupId, issuesIds);

    /// <summary>
    /// The read context is the extended argument here. InboxQuery calls this with the issues'
    /// null-context assignations.
    /// </summary>
    internal static IQueryable<IssueRelatedData> IssuesRelatedData(this IMaterializedViewsReadContext readContext,
        IQueryable<IssueListAssignation> issuesListsAssignations)
        => Queryable.IssuesRelatedData(readContext, issuesListsAssignations);

    /// <summary>
    /// Forwards to ProjectsItemsRelatedData, not to a method of its own name. It passes the read
    /// context along with the issues, list assignations, project visibility and project items.
    /// </summary>
    internal static IQueryable<IssueRelatedData> IssueRelatedData(this IMaterializedViewsReadContext readContext,
        IQueryable<IssueDetailsView> issues, IQueryable<IssueListsAssignationsView> issuesListsAssignations,
        IQueryable<ProjectVisibilityView> projectsVisibility, IQueryable<ProjectDetailsView> projectsItems)
        => Queryable.ProjectsItemsRelatedData(readContext, issues, issuesListsAssignations, projectsVisibility, projectsItems);
}
