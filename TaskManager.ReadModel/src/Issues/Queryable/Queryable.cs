/*
 * Builds composable LINQ query fragments over the read model's materialized views and exposes them
 * as delegate-typed static fields that callers can chain. Filters narrow
 * IQueryable<IssueDetailsView>. List builders turn issues or section assignations into
 * IssueListAssignation rows, each holding an issue id, a list name and an attach time.
 * PagedListAssignations sorts and pages those rows, and IssuesRelatedData expands them into
 * IssueRelatedData rows. Every fragment only composes an IQueryable, so the query provider
 * translates the work when the caller enumerates the result. The only state the fragments share is
 * the unassigned section id and the two issue-state sets.
 */
using TaskManager.ReadModel.Cycles;
using TaskManager.ReadModel.Inbox;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.IssueSummaries.Views;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Projects.Views;
using TaskManager.ReadModel.Workgroups.Views;
using TaskManager.ReadModel.WorkgroupContexts.Views;

namespace TaskManager.ReadModel.Issues.Queryable;

/// <summary>
/// Holds no mutable state: every member is a constant, a state set or a readonly delegate field, so
/// callers can pass the fragments around as values and nest one inside another.
/// </summary>
internal static class Queryable
{
    /// <summary>
    /// A section id that means an issue has no real section. SelectIssuesSectionAssignations treats
    /// it the same as a null SectionId and redirects the issue to its workgroup's active or
    /// completed section.
    /// </summary>
    private const string UnassignedSectionId = "unassigned";
    
    /// <summary>
    /// The states that count as active. ActiveWorkgroupIssues filters on this set.
    /// SelectedWorkgroupIssues gives every state outside it, not only Resolved, the completed list
    /// name.
    /// </summary>
    private static readonly IssueState[] ActiveIssueStates = [
        IssueState.Open,
        IssueState.Pending,
        IssueState.InReview
    ];
    /// <summary>
    /// Only Resolved counts as completed, and each access builds a new array. A state that is in
    /// neither set is returned by neither ActiveWorkgroupIssues nor CompletedWorkgroupIssues.
    /// </summary>
    private static IssueState[] CompletedIssueStates => [IssueState.Resolved];
    
    /// <summary>
    /// Takes issues already in memory or in a query, plus one workgroup id, and yields that
    /// workgroup's active list entries.
    /// </summary>
    internal delegate IQueryable<IssueListAssignation> ActiveWorkgroupIssuesFunc(
        IQueryable<IssueDetailsView> issues, 
        string workgroupId);
    
    internal static readonly ActiveWorkgroupIssuesFunc ActiveWorkgroupIssues = 
        (issues, workgroupId) =>
            issues
                .Where(issue =>
                    issue.WorkgroupId == workgroupId &&
                    ActiveIssueStates.Contains(issue.State))
                .Select(issue => new IssueListAssignation
                {
                    IssueId = issue.Id,
                    ListName = $"active@{workgroupId}.wg"
                });
    
    /// <summary>
    /// Takes workgroups and their sections and yields the sections that are not the completed one.
    /// </summary>
    internal delegate IQueryable<WorkgroupSectionsView> ActiveWorkgroupsSectionsFunc(
        IQueryable<WorkgroupView> workgroups,
        IQueryable<WorkgroupSectionsView> sections);
    
    /// <summary>
    /// The inner join drops sections whose workgroup is absent from the workgroups query. Each
    /// workgroup's CompletedSectionId section is then dropped. A workgroup that appears twice
    /// repeats its sections.
    /// </summary>
    internal static readonly ActiveWorkgroupsSectionsFunc ActiveWorkgroupsSections = (workgroups, sections) =>
        workgroups
            .Join(
                sections, 
                workgroup => workgroup.WorkgroupId, 
                section => section.WorkgroupId,
                (workgroup, section) => new { workgroup, section })
            .Where(sectionWithWorkgroup => sectionWithWorkgroup.section.SectionId != sectionWithWorkgroup.workgroup.CompletedSectionId)
            .Select(sectionWithWorkgroup => sectionWithWorkgroup.section);

    
    /// <summary>
    /// Takes issues and project detail rows and yields a fixed list of issues whose project detail
    /// is locked.
    /// </summary>
    internal delegate IQueryable<IssueListAssignation> BlockedIssuesFunc(
        IQueryable<IssueDetailsView> issues, 
        IQueryable<ProjectDetailsView> projectDetails);
    
    /// <summary>
    /// Joins on issue id and keeps only locked project detail rows, under the fixed name
    /// "BlockedIssues". An issue with two locked detail rows yields two assignations.
    /// NotLockedIssues keeps exactly the issues this leaves out when given the same projectDetails.
    /// </summary>
    internal static readonly BlockedIssuesFunc BlockedIssues = (issues, projectDetails) =>
        issues
            .Join(
                projectDetails, 
                issue => issue.Id, 
                projectDetail => projectDetail.IssueId,
                (issue, projectDetail) => new { issue, projectDetail })
            .Where(h => h.projectDetail.IsLocked)
            .Select(h => new IssueListAssignation
            {
                IssueId = h.issue.Id,
                ListName = "BlockedIssues"
            });
    
    /// <summary>
    /// Takes issues and a workgroup id and yields that workgroup's resolved issues as completed
    /// list entries.
    /// </summary>
    internal delegate IQueryable<IssueListAssignation> CompletedWorkgroupIssuesFunc(
        IQueryable<IssueDetailsView> issues, 
        string workgroupId);
    
    /// <summary>
    /// Filters on the workgroup and CompletedIssueStates and names the list
    /// "completed@{workgroupId}.wg". AttachedAt takes ResolvedAt, so when PagedListAssignations
    /// sorts the rows, issues with equal sort order come out most recently resolved first.
    /// </summary>
    internal static readonly CompletedWorkgroupIssuesFunc CompletedWorkgroupIssues = 
        (issues, workgroupId) => 
            issues
                .Where(issue => 
                    issue.WorkgroupId == workgroupId &&
                    CompletedIssueStates.Contains(issue.State))
                .Select(issue => new IssueListAssignation
                {
                    IssueId = issue.Id,
                    ListName = $"completed@{workgroupId}.wg",
                    AttachedAt = issue.ResolvedAt
                });
    
    /// <summary>
    /// Takes issues, the stored list assignations and an optional set of list names. A null set
    /// means no filter.
    /// </summary>
    internal delegate IQueryable<IssueListAssignation> IssuesFromSelectedListsFunc(
        IQueryable<IssueDetailsView> issues, 
        IQueryable<IssueListsAssignationsView> issueListsAssignations, 
        string[]? listNames);
    
    /// <summary>
    /// With listNames null, this yields every assignation row whose issue exists. An empty array
    /// matches nothing and yields an empty result.
    /// </summary>
    internal static readonly IssuesFromSelectedListsFunc IssuesFromSelectedLists = (issues, issueListsAssignations, listNames) =>
    {
        // Lowercases the requested names once in memory, so the query only has to lowercase the
        // stored name. For example, "Inbox" and a stored "INBOX" both compare as "inbox".
        var normalizedListNames = listNames?.Select(x => x.ToLower()).ToArray();
        
        // The inner join drops assignation rows for unknown issue ids. The output keeps the stored
        // casing of ListName and carries over the list's attach time.
        return issues
            .Join(
                issueListsAssignations, 
                issue => issue.Id, 
                listsAssignation => listsAssignation.IssueId,
                (issue, listsAssignation) => new { issue, listsAssignation })
            .Where(h => listNames == null || normalizedListNames!.Contains(h.listsAssignation.ListName.ToLower()))
            .Select(h => new IssueListAssignation{
                IssueId = h.issue.Id,
                ListName = h.listsAssignation.ListName,
                AttachedAt = h.listsAssignation.ListAttachedAt
            });
    };
    
    /// <summary>
    /// The single-name form of IssuesFromSelectedListsFunc, without a null-means-all option.
    /// </summary>
    internal delegate IQueryable<IssueListAssignation> IssuesFromSelectedListFunc(
        IQueryable<IssueDetailsView> issues, 
        IQueryable<IssueListsAssignationsView> issueListsAssignations, 
        string listNames);
    
    /// <summary>
    /// listNames must not be null: ToLowerInvariant throws before any query is built. The name is
    /// matched case-insensitively against stored list names.
    /// </summary>
    internal static readonly IssuesFromSelectedListFunc IssuesFromSelectedList = (issues, issueListsAssignations, listNames) =>
    {
        // Uses ToLowerInvariant on the parameter while the query side uses ToLower, so names
        // containing culture-sensitive letters may compare differently from
        // IssuesFromSelectedLists.
        var normalizedListName = listNames.ToLowerInvariant();
        
        // Joins issues to their assignation rows by issue id and keeps those whose lowercased name
        // equals the requested one. An issue listed twice under the same name yields two rows.
        return issues
            .Join(
                issueListsAssignations, 
                issue => issue.Id, 
                listsAssignation => listsAssignation.IssueId,
                (issue, listsAssignation) => new { issue, listsAssignation })
            .Where(h => h.listsAssignation.ListName.ToLower() == normalizedListName)
            .Select(h => new IssueListAssignation{
                IssueId = h.issue.Id,
                ListName = h.listsAssignation.ListName,
                AttachedAt = h.listsAssignation.ListAttachedAt
            });
    };

    /// <summary>
    /// Takes a set of sections and section assignations and yields the assignations that fall in
    /// those sections.
    /// </summary>
    internal delegate IQueryable<WorkgroupIssueSectionAssignationData> IssuesFromSelectedSectionsFunc(
        IQueryable<WorkgroupSectionsView> sections, 
        IQueryable<WorkgroupIssueSectionAssignationData> sectionsAssignations);
    
    /// <summary>
    /// Matches on the (WorkgroupId, SectionId) pair, which anonymous-type keys compare field by
    /// field, and returns the assignation row unchanged. For example, passing the output of
    /// ActiveWorkgroupsSections keeps only assignations outside completed sections. Duplicate
    /// section rows duplicate the result.
    /// </summary>
    internal static readonly IssuesFromSelectedSectionsFunc IssuesFromSelectedSections = 
        (sections, sectionsAssignations) =>
            sections
                .Join(
                    sectionsAssignations,
                    section => new { section.WorkgroupId, section.SectionId },
                    sectionAssignation => new { sectionAssignation.WorkgroupId, sectionAssignation.SectionId },
                    (_, sectionAssignation) => sectionAssignation);
    
    /// <summary>
    /// Takes issues and stored list assignations and yields one entry per pairing, dropping issues
    /// that are in no list.
    /// </summary>
    internal delegate IQueryable<IssueListAssignation> IssuesListsAssignationsFunc(
        IQueryable<IssueDetailsView> issues, 
        IQueryable<IssueListsAssignationsView> issuesListsAssignations);
    
    /// <summary>
    /// A plain inner join that sets only IssueId and ListName. AttachedAt keeps its default, unlike
    /// IssuesFromSelectedLists. IssuesWithDefaultListsAssignationsIfEmpty keeps unlisted issues as
    /// well.
    /// </summary>
    internal static readonly IssuesListsAssignationsFunc IssuesListsAssignations = (issues, listsAssignations) =>
        issues
            .Join(
                listsAssignations,
                i => i.Id,
                ila => ila.IssueId,
                (i, ila) => new IssueListAssignation
                {
                    IssueId = i.Id,
                    ListName = ila.ListName
                });
    
    /// <summary>
    /// The readContext supplies every view that the per-row subqueries read. The assignations
    /// decide which issues appear and which list's ordering row sets SortOrder, so an issue in two
    /// lists yields two rows. ActivityStream and its LastSeenAt come from two separate lookups of
    /// the first stream row. AssigneeInvitation is only a pending one, neither accepted nor
    /// rejected. UploadingAttachments holds only uploads with no ProcessedAt. ReceivedAt is the
    /// latest ActivatedAt. IsLocked is true if any project detail row is locked, while ProjectId is
    /// taken from the first row found.
    /// </summary>
    internal delegate IQueryable<IssueRelatedData> IssuesRelatedDataFunc(
        IMaterializedViewsReadContext readContext, 
        IQueryable<IssueListAssignation> issuesListsAssignations);
    
    /// <summary>
    /// One row per assignation whose issue exists; every related view is read by issue id in the
    /// same database query. SortOrder stays 0 when the list has no ordering row for the issue.
    /// </summary>
    internal static readonly IssuesRelatedDataFunc IssuesRelatedData = (readContext, issuesListsAssignations) =>
        issuesListsAssignations
            .Join<IssueListAssignation, IssueDetailsView, string, IssueRelatedData>(
                readContext.View<IssueDetailsView>(),
                assignation => assignation.IssueId,
                issue => issue.Id,
                (assignation, issue) => new IssueRelatedData
                {
                    Issue = issue,
                    ActivityStream = readContext.View<IssueActivityStreamView>()
                        .Where(stream => stream.IssueId == issue.Id)
                        .Select(stream => stream.Items)
                        .FirstOrDefault(),
                    ActivityStreamLastSeenAt = readContext.View<IssueActivityStreamView>()
                        .Where(stream => stream.IssueId == issue.Id)
                        .Select(stream => stream.LastSeenAt)
                        .FirstOrDefault(),
                    NewActivityBoxItems = readContext.View<NewActivityBoxItemView>()
                        .Where(item => item.IssueId == issue.Id)
                        .ToList(),
                    Attachments = readContext.View<IssueAttachmentView>()
                        .Where(attachment => attachment.IssueId == issue.Id)
                        .ToList(),
                    CommentsAttachments = readContext.View<IssueCommentsAttachmentView>()
                        .Where(attachment => attachment.IssueId == issue.Id)
                        .ToList(),
                    UploadingAttachments = readContext.View<IssueAttachmentsUploadQueueView>()
                        .Where(upload => upload.IssueId == issue.Id && upload.ProcessedAt == null)
                        .ToList(),
                    AssigneeInvitation = readContext.View<IssueAssigneeInvitationsView>()
                        .FirstOrDefault(invitation => invitation.Id == issue.AssigneeInvitationId &&
                                                      !invitation.IsAccepted &&
                                                      !invitation.IsRejected),
                    Cycle = readContext.View<CycleDetailsView>()
                        .FirstOrDefault(cycle => cycle.Id == issue.CycleId),
                    ListName = assignation.ListName,
                    SortOrder = readContext.View<IssueOrderListItemView>()
                        .Where(order => order.IssueId == issue.Id && order.ListName == assignation.ListName)
                        .Select(order => order.SortOrder)
                        .FirstOrDefault(),
                    AttachedToListAt = assignation.AttachedAt,
                    ReceivedAt = readContext.View<IssueReceivedNotificationView>()
                        .Where(received => received.IssueId == issue.Id)
                        .OrderByDescending(received => received.ActivatedAt)
                        .Select(received => received.ActivatedAt)
                        .FirstOrDefault(),
                    ProjectId = readContext.View<ProjectDetailsView>()
                        .Where(project => project.IssueId == issue.Id)
                        .Select(project => project.ProjectId)
                        .FirstOrDefault(),
                    IsLocked = readContext.View<ProjectDetailsView>()
                        .Any(project => project.IssueId == issue.Id && project.IsLocked),
                    Summary = readContext.View<IssueSummaryView>()
                        .FirstOrDefault(summary => summary.IssueId == issue.Id),
                    ExternalLinks = readContext.View<IssueExternalLinksView>()
                        .Where(link => link.IssueId == issue.Id)
                        .Select(link => new ExternalLinkProjection
                        {
                            Id = link.Id,
                            Url = link.Url,
                            ExternalId = link.ExternalId,
                            Type = link.Type,
                            CreatorUserId = link.CreatedByUserId
                        })
                        .ToList(),
                    ContextIds = readContext.View<ContextIssuesView>()
                        .Where(context => context.IssueId == issue.Id)
                        .Select(context => context.ContextId)
                        .ToList(),
                    WorkgroupContextIds = readContext.View<WorkgroupContextIssuesView>()
                        .Where(context => context.IssueId == issue.Id)
                        .Select(context => context.WorkgroupContextId)
                        .ToList()
                });
    
    /// <summary>
    /// Combines issues, their list assignations, project visibility rows and project items into one
    /// data row per project item.
    /// </summary>
    internal delegate IQueryable<IssueRelatedData> ProjectsItemsRelatedDataFunc(
        IMaterializedViewsReadContext readContext,
        IQueryable<IssueDetailsView> issues,
        IQueryable<IssueListsAssignationsView> issuesListsAssignations,
        IQueryable<ProjectVisibilityView> projectsVisibility,
        IQueryable<ProjectDetailsView> projectsItems);

    /// <summary>
    /// One row per project item whose issue exists: the issue's related data as IssuesRelatedData
    /// reads it on the issue's own list, with the item, its project and whether that project is
    /// closed or hidden.
    /// </summary>
    internal static readonly ProjectsItemsRelatedDataFunc ProjectsItemsRelatedData =
        (readContext, issues, issuesListsAssignations, projectsVisibility, projectsItems) =>
            projectsItems
                .Join(
                    IssuesRelatedData(readContext, IssuesWithDefaultListsAssignationsIfEmpty(issues, issuesListsAssignations)),
                    projectItem => projectItem.IssueId,
                    issueData => issueData.Issue!.Id,
                    (projectItem, issueData) => new IssueRelatedData
                    {
                        Issue = issueData.Issue,
                        ActivityStream = issueData.ActivityStream,
                        ActivityStreamLastSeenAt = issueData.ActivityStreamLastSeenAt,
                        NewActivityBoxItems = issueData.NewActivityBoxItems,
                        Attachments = issueData.Attachments,
                        CommentsAttachments = issueData.CommentsAttachments,
                        UploadingAttachments = issueData.UploadingAttachments,
                        AssigneeInvitation = issueData.AssigneeInvitation,
                        Cycle = issueData.Cycle,
                        ListName = issueData.ListName,
                        SortOrder = issueData.SortOrder,
                        AttachedToListAt = issueData.AttachedToListAt,
                        ReceivedAt = issueData.ReceivedAt,
                        ProjectId = projectItem.ProjectId,
                        Project = projectItem,
                        IsProjectClosed = projectItem.IsProjectClosed,
                        IsProjectHidden = projectsVisibility.Any(visibility => visibility.ProjectId == projectItem.ProjectId && visibility.IsHidden),
                        IsLocked = issueData.IsLocked,
                        Summary = issueData.Summary,
                        ExternalLinks = issueData.ExternalLinks,
                        ContextIds = issueData.ContextIds,
                        WorkgroupContextIds = issueData.WorkgroupContextIds
                    });
    
    /// <summary>
    /// Takes issues and the day's range and yields the issues resolved within it.
    /// </summary>
    internal delegate IQueryable<IssueDetailsView> IssuesResolvedTodayFunc(
        IQueryable<IssueDetailsView> issues, 
        DatesRange todayDatesRange);
    
    /// <summary>
    /// Uses a half-open range: a resolution at exactly FromInclusive counts, one at exactly
    /// ToExclusive does not. With a range from 00:00 to the next day's 00:00, an issue resolved at
    /// 00:00 the next day falls outside. The HasValue filter drops unresolved issues before the
    /// comparison.
    /// </summary>
    internal static readonly IssuesResolvedTodayFunc IssuesResolvedToday = (issues, todayDatesRange) =>
        issues
            .Where(x => x.ResolvedAt.HasValue)
            .Where(issue =>
                issue.ResolvedAt >= todayDatesRange.FromInclusive &&
                issue.ResolvedAt < todayDatesRange.ToExclusive);
    
    /// <summary>
    /// Takes issues and stored list assignations and yields at least one entry per issue.
    /// </summary>
    internal delegate IQueryable<IssueListAssignation> IssuesWithDefaultListsAssignationsIfEmptyFunc(
        IQueryable<IssueDetailsView> issues, 
        IQueryable<IssueListsAssignationsView> issuesListsAssignations);
    
    /// <summary>
    /// A left outer join built from GroupJoin, SelectMany and DefaultIfEmpty. An issue in lists X
    /// and Y yields two rows. An issue in no list yields one row named "Unknown" with a default
    /// AttachedAt. ProjectsItemsRelatedData relies on this so unlisted issues still get data.
    /// </summary>
    internal static readonly IssuesWithDefaultListsAssignationsIfEmptyFunc IssuesWithDefaultListsAssignationsIfEmpty = (issues, listsAssignations) =>
        issues
            .GroupJoin(listsAssignations, i => new { i.Id }, ila => new {Id = ila.IssueId},
                (i, issueListsAssignations) => new { i, issueListsAssignations })
            .SelectMany(
                h => h.issueListsAssignations.DefaultIfEmpty(), 
                (h, ila) => new IssueListAssignation{
                    IssueId = h.i.Id,
                    ListName = ila != null 
                        ? ila.ListName 
                        : "Unknown",
                    AttachedAt = ila != null 
                        ? ila.ListAttachedAt 
                        : default
                });
    
    /// <summary>
    /// Takes issues and an assignee id.
    /// </summary>
    internal delegate IQueryable<IssueDetailsView> IssuesWithSelectedAssigneeFunc(
        IQueryable<IssueDetailsView> issues, 
        string assigneeId);
    
    /// <summary>
    /// Keeps issues whose AssigneeId equals the given id exactly.
    /// </summary>
    internal static readonly IssuesWithSelectedAssigneeFunc IssuesWithSelectedAssignee = 
        (issues, assigneeId) =>
            issues.Where(issue => issue.AssigneeId == assigneeId);
    
    /// <summary>
    /// Takes issues and a requester id.
    /// </summary>
    internal delegate IQueryable<IssueDetailsView> IssuesWithSelectedRequesterFunc(
        IQueryable<IssueDetailsView> issues, 
        string requesterId);
    
    /// <summary>
    /// Keeps issues whose RequesterId equals the given id exactly.
    /// </summary>
    internal static readonly IssuesWithSelectedRequesterFunc IssuesWithSelectedRequester = (issues, requesterId) =>
        issues.Where(issue => issue.RequesterId == requesterId);

    /// <summary>
    /// Takes issues, issue-to-workgroup-context links and one workgroup context id.
    /// </summary>
    internal delegate IQueryable<IssueDetailsView> IssuesWithSelectedWorkgroupContextFunc(
        IQueryable<IssueDetailsView> issues, 
        IQueryable<WorkgroupContextIssuesView> workgroupContextIssues,
        string workgroupContextId);
    
    /// <summary>
    /// Joins each issue to its context links and keeps links to the given context. Issues with no
    /// link drop out, and an issue linked to that context by two rows appears twice.
    /// </summary>
    internal static readonly IssuesWithSelectedWorkgroupContextFunc IssuesWithSelectedWorkgroupContext =
        (issues, workgroupContextIssues, workgroupContextId) =>
            issues
                .Join(
                    workgroupContextIssues, 
                    issue => issue.Id, 
                    workgroupContext => workgroupContext.IssueId,
                    (issue, workgroupContext) => new {issue, workgroupContext})
                .Where(h => h.workgroupContext.WorkgroupContextId == workgroupContextId)
                .Select(h => h.issue);
    
    /// <summary>
    /// Takes issues and project detail rows.
    /// </summary>
    internal delegate IQueryable<IssueDetailsView> NotLockedIssuesFunc(
        IQueryable<IssueDetailsView> issues, 
        IQueryable<ProjectDetailsView> projectDetails);
    
    /// <summary>
    /// Drops the issues that have a locked project detail row; issues outside any project stay.
    /// </summary>
    internal static readonly NotLockedIssuesFunc NotLockedIssues = (issues, projectDetails) =>
        issues.Where(issue => !projectDetails.Any(projectDetail => projectDetail.IssueId == issue.Id && projectDetail.IsLocked));
    
    /// <summary>
    /// Takes assignations, issues, ordering rows and a zero-based page, and yields that page of
    /// assignations.
    /// </summary>
    internal delegate IQueryable<IssueListAssignation> PagedListAssignationsFunc(
        IQueryable<IssueListAssignation> listAssignations, 
        IQueryable<IssueDetailsView> issues, 
        IQueryable<IssueOrderListItemView> issuesOrder, 
        int pageIndex, 
        int pageSize);
    
    /// <summary>
    /// Sorts the assignations of existing issues as the lists are shown (sort order, then newest
    /// attachment, then issue id descending) and takes one zero-based page of them.
    /// </summary>
    internal static readonly PagedListAssignationsFunc PagedListAssignations = 
        (listAssignations, issues, issuesOrder, pageIndex, pageSize) =>
            listAssignations
                .Where(assignation => issues.Any(issue => issue.Id == assignation.IssueId))
                .OrderBy(assignation => issuesOrder
                    .Where(order => order.IssueId == assignation.IssueId && order.ListName == assignation.ListName)
                    .Select(order => order.SortOrder)
                    .FirstOrDefault())
                .ThenByDescending(assignation => assignation.AttachedAt)
                .ThenByDescending(assignation => assignation.IssueId)
                .Skip(pageSize * pageIndex)
                .Take(pageSize);
    
    /// <summary>
    /// pageSize defaults to 100 when the delegate is called without it, so
    /// PagedIssueListItems(query, 0) yields the first 100 rows.
    /// </summary>
    internal delegate IQueryable<IssueRelatedData> PagedIssueListItemsFunc(
        IQueryable<IssueRelatedData> innerQuery, 
        int pageIndex, 
        int pageSize = 100);
    
    /// <summary>
    /// Applies no ordering of its own, so a page holds whatever order innerQuery already carries.
    /// pageIndex 1 with pageSize 100 skips 100 rows and takes the next 100.
    /// </summary>
    internal static readonly PagedIssueListItemsFunc PagedIssueListItems = 
        (innerQuery, pageIndex, pageSize) =>
            innerQuery
                .Skip(pageSize * pageIndex)
                .Take(pageSize);
    
    /// <summary>
    /// Takes issues, workgroups, sections and section assignations, and places each issue in a
    /// section.
    /// </summary>
    internal delegate IQueryable<WorkgroupIssueSectionAssignationData> SelectIssuesSectionAssignationsFunc(
        IQueryable<IssueDetailsView> issues,
        IQueryable<WorkgroupView> workgroups,
        IQueryable<WorkgroupSectionsView> sections,
        IQueryable<WorkgroupSectionIssueAssignationView> sectionAssignations);

    
    /// <summary>
    /// Takes issues and an array of issue ids.
    /// </summary>
    internal delegate IQueryable<IssueDetailsView> SelectedIssuesFunc(
        IQueryable<IssueDetailsView> issues, 
        string[] issuesIds);
    
    /// <summary>
    /// Filters by membership, so duplicate ids do not duplicate issues, and an empty array yields
    /// nothing. Ids with no matching issue are ignored.
    /// </summary>
    internal static readonly SelectedIssuesFunc SelectedIssues = (issues, issuesIds) => 
        issues.Where(issue => issuesIds.Contains(issue.Id));
            
    /// <summary>
    /// Assignations are matched to sections by workgroup and section. An issue with no section
    /// (null or UnassignedSectionId) goes to its workgroup's CompletedSectionId when resolved and
    /// to its ActiveSectionId otherwise.
    /// </summary>
    internal static readonly SelectIssuesSectionAssignationsFunc SelectIssuesSectionAssignations = 
        (issues, workgroups, sections, sectionAssignations) =>
            workgroups
                .Join(
                    sections, 
                    workgroup => new { workgroup.WorkgroupId },
                    section => new { section.WorkgroupId },
                    (workgroup, section) => new { workgroup, section }
                )
                .Join(
                    sectionAssignations, 
                    workgroupSection => new { workgroupSection.section.WorkgroupId },
                    sectionAssignation => new { sectionAssignation.WorkgroupId },
                    (workgroupSection, sectionAssignation) => new { workgroupSection.workgroup, workgroupSection.section, sectionAssignation })
                .Join(
                    issues,
                    workgroupHasSectionIssueAssignation => new { workgroupHasSectionIssueAssignation.sectionAssignation.IssueId },
                    issue => new { IssueId = issue.Id },
                    (workgroupHasSectionIssueAssignation, issue) => new { workgroupHasSectionIssueAssignation, issue })
                .Where(x =>
                    x.workgroupHasSectionIssueAssignation.sectionAssignation.SectionId == x.workgroupHasSectionIssueAssignation.section.SectionId ||
                    (x.workgroupHasSectionIssueAssignation.sectionAssignation.SectionId == null ||
                     x.workgroupHasSectionIssueAssignation.sectionAssignation.SectionId == UnassignedSectionId) &&
                    x.workgroupHasSectionIssueAssignation.section.SectionId == (x.issue.State == IssueState.Resolved
                        ? x.workgroupHasSectionIssueAssignation.workgroup.CompletedSectionId
                        : x.workgroupHasSectionIssueAssignation.workgroup.ActiveSectionId))
                .Select(x => new WorkgroupIssueSectionAssignationData
                    {
                        WorkgroupId = x.workgroupHasSectionIssueAssignation.section.WorkgroupId,
                        SectionId = x.workgroupHasSectionIssueAssignation.section.SectionId,
                        IssueId = x.issue.Id,
                        IssuesListName = x.workgroupHasSectionIssueAssignation.section.IssuesListName,
                        AttachedAt = x.workgroupHasSectionIssueAssignation.sectionAssignation.AttachedAt
                    });
    
    /// <summary>
    /// Takes the section placements that SelectIssuesSectionAssignations produces.
    /// </summary>
    internal delegate IQueryable<IssueListAssignation> WorkgroupIssuesListAssignationsFunc(
        IQueryable<WorkgroupIssueSectionAssignationData> issues);
    
    /// <summary>
    /// Maps each placement to the list named by its section's IssuesListName and carries its
    /// AttachedAt, so section placements can be paged and enriched like any other list assignation.
    /// </summary>
    internal static readonly WorkgroupIssuesListAssignationsFunc WorkgroupIssuesListAssignations = (issues) =>
        issues
            .Select(issue => new IssueListAssignation
            {
                IssueId = issue.IssueId,
                ListName = issue.IssuesListName,
                AttachedAt = issue.AttachedAt
            });
    
    /// <summary>
    /// Takes issues, a workgroup id and the requested issue ids.
    /// </summary>
    internal delegate IQueryable<IssueListAssignation> SelectedWorkgroupIssuesFunc(
        IQueryable<IssueDetailsView> issues,
        string workgroupId, 
        string[] issuesIds);
    
    internal static readonly SelectedWorkgroupIssuesFunc SelectedWorkgroupIssues = (issues, workgroupId, issuesIds) => 
        issues
            .Where(issue => 
                issue.WorkgroupId == workgroupId &&
                issuesIds.Contains(issue.Id))
            .Select(issue => new IssueListAssignation
            {
                IssueId = issue.Id,
                ListName = 
                    ActiveIssueStates.Contains(issue.State)
                        ? $"active@{workgroupId}.wg"
                        : $"completed@{workgroupId}.wg",
            });
}
