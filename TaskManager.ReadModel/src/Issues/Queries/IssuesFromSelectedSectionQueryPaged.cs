/*
 * Returns one page of issues from a single workgroup section, keyed by that section id. Issues
 * kept by NotLockedIssues are matched to their workgroup sections, narrowed to the chosen section
 * and its list assignations, then paged and ordered in the database before related data is joined.
 * Comment reactions, mentions, watchers and section assignations are loaded as separate queries.
 * Each page row is then mapped with them into a section item that keeps its sort order and attach
 * time.
 */
using Microsoft.EntityFrameworkCore;

using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Mappers;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Projects.Views;
using TaskManager.ReadModel.Workgroups.Views;
using static TaskManager.ReadModel.Issues.Queryable.Queryable;

namespace TaskManager.ReadModel.Issues.Queries;

public partial class IssuesFromSelectedSectionQueryPaged : IAsyncQuery<IssuesBySectionId<WorkgroupOrderedIssueSectionItem>> {
    private readonly string workgroupId;
    private readonly string sectionId;
    private readonly string userId;
    private readonly int pageIndex;
    private readonly int pageSize;

    /// <summary>
    /// The defaults give pageIndex 0 and pageSize 100, and both are passed unchanged to
    /// PagedListAssignations.
    /// </summary>
    public IssuesFromSelectedSectionQueryPaged(
        string workgroupId,
        string sectionId,
        string userId,
        int pageIndex = 0,
        int pageSize = 100) {
        this.workgroupId = workgroupId;
        this.sectionId = sectionId;
        this.userId = userId;
        this.pageIndex = pageIndex;
        this.pageSize = pageSize;
    }

    public async Task<IssuesBySectionId<WorkgroupOrderedIssueSectionItem>> ExecuteAsync(
        IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator) {
        var workgroup = readContext.View<WorkgroupView>()
            .Where(x => x.WorkgroupId == workgroupId);

        var workgroupSectionsView = readContext.View<WorkgroupSectionsView>()
            .Where(x => x.WorkgroupId == workgroupId && x.SectionId == sectionId);

        var issues = readContext.View<IssueDetailsView>();
        var issuesSectionsView = readContext.View<WorkgroupSectionIssueAssignationView>();
        var projects = readContext.View<ProjectDetailsView>();

        var openIssues = NotLockedIssues(issues, projects);

        // This assignation query is kept separate because it is later read whole into a dictionary
        // for attach times, while the narrowed copy below feeds the page.
        var issuesSectionsAssignation = Queryable.Queryable.SelectIssuesSectionAssignations(
            openIssues,
            workgroup,
            readContext.View<WorkgroupSectionsView>(),
            issuesSectionsView);

        var selectedIssuesSectionsAssignation =
            Queryable.Queryable.IssuesFromSelectedSections(workgroupSectionsView, issuesSectionsAssignation);

        var selectedIssuesListAssignations =
            Queryable.Queryable.WorkgroupIssuesListAssignations(selectedIssuesSectionsAssignation);

        // Only this paged query limits rows; the reaction, mention and watcher lookups below use
        // the unpaged assignations, so they load data for every issue in the section, not just the
        // page.
        var selectedIssuesListAssignationsPagedAndSorted = PagedListAssignations(
            selectedIssuesListAssignations,
            issues,
            readContext.View<IssueOrderListItemView>(),
            pageIndex,
            pageSize);

        var selectedIssuesQuery = SortIssues(
            Queryable.Queryable.IssuesRelatedData(readContext, selectedIssuesListAssignationsPagedAndSorted));

        var reactionsByIssueIdLookup = await IssueComments.Queryable.Queryable
            .IssuesCommentsReactions(
                selectedIssuesListAssignations,
                readContext.View<CommentReactionsView>())
            .ToLookupByIssueIdAsync();

        var mentionsByIssueIdLookup = await IssueComments.Queryable.Queryable
            .IssuesCommentsMentions(
                selectedIssuesListAssignations,
                readContext.View<CommentMentionsView>())
            .ToLookupByIssueIdAsync();

        // This reads the assignations for the whole workgroup, not only the selected section, and
        // ToDictionaryAsync throws when two rows share an issue id.
        var sectionsAssignations = await issuesSectionsAssignation
            .ToDictionaryAsync(x => x.IssueId, x => x);

        var watchersByIssues = await IssueWatchers.Queryable.Queryable
            .IssuesWatchers(selectedIssuesListAssignations, readContext.View<IssueWatchersView>())
            .ToLookupByIssueIdAsync();

        // The page query is sorted in the database, and the parallel projection keeps that
        // order in the list it builds.
        var selectedIssues = (await selectedIssuesQuery.ToListAsync()).AsParallel().AsOrdered();

        var sectionItems = selectedIssues
            .Select(issueData => {
                var issue = IssueDataMapper.BuildIssueData(
                    userId,
                    attachmentThumbnailsUrlGenerator,
                    issueData,
                    reactionsByIssueIdLookup[issueData.Issue.Id],
                    mentionsByIssueIdLookup[issueData.Issue.Id],
                    watchersByIssues[issueData.Issue.Id]);

                // An issue without a matching section assignation keeps a null attach time rather
                // than failing.
                DateTime? attachedAt = null;
                var sortOrder = issueData.SortOrder;

                if (sectionsAssignations.TryGetValue(issueData.Issue.Id, out var value)) {
                    attachedAt = value.AttachedAt;
                }

                return new WorkgroupOrderedIssueSectionItem(issue, sortOrder, attachedAt);
            })
            .ToList();

        // The result always holds exactly one entry, under the requested section id, even when the
        // page is empty.
        return new IssuesBySectionId<WorkgroupOrderedIssueSectionItem>(new Dictionary<string, IEnumerable<WorkgroupOrderedIssueSectionItem>>() {
            { sectionId, sectionItems }
        });
    }

    /// <summary>
    /// Orders by ascending sort order, then newest list attachment first, then issue id descending,
    /// which fixes the order among ties; for example, two issues with sort order 1 and the same
    /// attach time come out as id "b" before "a".
    /// </summary>
    private static IQueryable<IssueRelatedData> SortIssues(IQueryable<IssueRelatedData> issues) {
        return issues
            .OrderBy(x => x.SortOrder)
            .ThenByDescending(x => x.AttachedToListAt)
            .ThenByDescending(x => x.Issue.Id);
    }
}
