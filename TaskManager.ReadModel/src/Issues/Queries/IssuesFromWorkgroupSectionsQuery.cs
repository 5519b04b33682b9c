/*
 * Loads the issues that are not locked and sit in the chosen workgroup sections, with their
 * comment reactions, mentions and watchers, and groups them by section id. It first composes
 * deferred queries: issues that are not locked, then their section assignations within the given
 * workgroups, narrowed to the selected sections, then turned into list assignations and related
 * data. It then opens a deferred SQLite transaction so that every read sees one state of the
 * database. Per-issue lookups feed the mapper in parallel, and the assignation dictionary supplies
 * each issue's section id and attach time. Selected sections with no issues still appear with
 * empty lists.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Mappers;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.Projects.Views;
using TaskManager.ReadModel.Workgroups.Views;
using static TaskManager.ReadModel.Issues.Queryable.Queryable;
using static TaskManager.ReadModel.IssueComments.Queryable.Queryable;
using static TaskManager.ReadModel.IssueWatchers.Queryable.Queryable;

namespace TaskManager.ReadModel.Issues.Queries;

internal static partial class IssuesFromWorkgroupSectionsQuery
{
    /// <summary>
    /// readContext must be a DbContext whose connection is a SqliteConnection, or the casts below
    /// throw InvalidCastException.
    /// </summary>
    public static async Task<IssuesBySectionId<WorkgroupOrderedIssueSectionItem>> ExecuteAsync(
        IMaterializedViewsReadContext readContext,
        IQueryable<WorkgroupView> workgroups,
        IQueryable<WorkgroupSectionsView> selectedSections,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator,
        string userId)
    {
        // These IQueryable values are only composed here; no database access happens until the
        // awaited reads inside the transaction.
        IQueryable<IssueDetailsView> allIssues = readContext.View<IssueDetailsView>();
        IQueryable<WorkgroupSectionIssueAssignationView> issuesSectionsAssignationsView =
            readContext.View<WorkgroupSectionIssueAssignationView>();
        IQueryable<ProjectDetailsView> projectDetailsView = readContext.View<ProjectDetailsView>();
        IQueryable<IssueDetailsView> notLockedIssues = NotLockedIssues(allIssues, projectDetailsView);

        IQueryable<WorkgroupSectionsView> sectionsView = readContext.View<WorkgroupSectionsView>();
        // Covers all sections of the given workgroups, not only the selected ones, and is later
        // loaded as a dictionary keyed by IssueId, so an issue with two assignations in these
        // workgroups makes ToDictionaryAsync throw.
        IQueryable<WorkgroupIssueSectionAssignationData> issuesSectionsAssignation = SelectIssuesSectionAssignations(
            notLockedIssues,
            workgroups,
            sectionsView,
            issuesSectionsAssignationsView);

        IQueryable<WorkgroupIssueSectionAssignationData> issuesFromSelectedSections = IssuesFromSelectedSections(
            selectedSections,
            issuesSectionsAssignation);

        IQueryable<IssueListAssignation> selectedIssuesListAssignations =
            WorkgroupIssuesListAssignations(issuesFromSelectedSections);

        IQueryable<IssueRelatedData> selectedIssuesQuery =
            IssuesRelatedData(readContext, selectedIssuesListAssignations);

        // The reads below run in one deferred transaction (a shared lock from the first read on), so
        // they see one state of the database even while issues are added, moved or deleted.
        var database = ((DbContext)readContext).Database;
        // Opening the connection explicitly keeps it open across all the reads below; otherwise EF
        // Core opens and closes it for each query and the transaction could not span them.
        await database.OpenConnectionAsync();
        using var readTransaction = ((SqliteConnection)database.GetDbConnection()).BeginTransaction(deferred: true);
        // Enlists EF Core's commands in readTransaction; the two are disposed at method end in
        // reverse order of declaration.
        await using var sharedTransaction = await database.UseTransactionAsync(readTransaction);

        var issueReactions = await IssuesCommentsReactions(
                selectedIssuesListAssignations,
                readContext.View<IssueComments.Views.CommentReactionsView>())
            .ToLookupByIssueIdAsync();

        var issueMentions = await IssuesCommentsMentions(
                selectedIssuesListAssignations,
                readContext.View<IssueComments.Views.CommentMentionsView>())
            .ToLookupByIssueIdAsync();

        // Supplies both the attach time in the mapping and the section id in the grouping loop.
        var sectionsAssignations = await issuesSectionsAssignation
            .ToDictionaryAsync(x => x.IssueId, x => x);

        var watchers = await IssuesWatchers(
                selectedIssuesListAssignations,
                readContext.View<IssueWatchersView>())
            .ToLookupByIssueIdAsync();

        // PLINQ without AsOrdered gives no order guarantee, so items inside a section list are not
        // sorted; each carries its SortOrder for the caller. The lookups and dictionary are only
        // read here, never written.
        var issueItems = (await selectedIssuesQuery.ToListAsync())
            .AsParallel()
            .Select(issueData =>
            {
                var issueModel = IssueDataMapper.BuildIssueData(
                    userId,
                    attachmentThumbnailsUrlGenerator,
                    issueData,
                    issueReactions[issueData.Issue.Id],
                    issueMentions[issueData.Issue.Id],
                    watchers[issueData.Issue.Id]);

                DateTime? attachedToSectionAt = null;
                int order = issueData.SortOrder;

                // When no assignation is found, attachedToSectionAt stays null.
                if (sectionsAssignations.TryGetValue(issueData.Issue.Id, out var assignationData))
                {
                    attachedToSectionAt = assignationData.AttachedAt;
                }

                return new WorkgroupOrderedIssueSectionItem(issueModel, order, attachedToSectionAt);
            })
            .ToList();

        // Buckets items by section id, creating each list on the first issue of that section.
        Dictionary<string, List<WorkgroupOrderedIssueSectionItem>> issuesBySection = new();
        foreach (WorkgroupOrderedIssueSectionItem issue in issueItems)
        {
            // Indexer rather than TryGetValue: read in the same transaction, every selected issue
            // comes from issuesSectionsAssignation.
            var sectionId = sectionsAssignations[issue.Data.Id].SectionId;
            if (!issuesBySection.TryGetValue(sectionId, out var issueList))
            {
                issueList = new List<WorkgroupOrderedIssueSectionItem>();
                issuesBySection.Add(sectionId, issueList);
            }

            issueList.Add(issue);
        }

        // add empty sections
        foreach (var section in selectedSections)
        {
            // TryAdd leaves lists already filled untouched. Enumerating selectedSections runs that
            // query here, while the transaction is still open.
            issuesBySection.TryAdd(section.SectionId, new List<WorkgroupOrderedIssueSectionItem>());
        }

        // Only the list values are exposed as IEnumerable; the keys stay the section ids.
        return new IssuesBySectionId<WorkgroupOrderedIssueSectionItem>(
            issuesBySection.ToDictionary(x => x.Key, v => v.Value.AsEnumerable()));
    }
}
