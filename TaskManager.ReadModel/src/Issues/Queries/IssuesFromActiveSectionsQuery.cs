/*
 * Returns the issues in a workgroup's active sections for the given user, keyed by section id.
 * Both views are filtered to the workgroup, ActiveWorkgroupsSections picks the sections from them,
 * and the shared section query does the rest.
 */
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.ReadModel.Issues.Queries;

public class IssuesFromActiveSectionsQuery : IAsyncQuery<IssuesBySectionId<WorkgroupOrderedIssueSectionItem>> {
    private readonly string workgroupId;
    private readonly string userId;

    public IssuesFromActiveSectionsQuery(string workgroupId, string userId) {
        this.workgroupId = workgroupId;
        this.userId = userId;
    }

    public async Task<IssuesBySectionId<WorkgroupOrderedIssueSectionItem>> ExecuteAsync(
        IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator) {
        var workgroup = readContext.View<WorkgroupView>()
            .Where(x => x.WorkgroupId == workgroupId);

        var workgroupsSectionsView = readContext.View<WorkgroupSectionsView>()
            .Where(x => x.WorkgroupId == workgroupId);

        // The workgroup and section filters stay unexecuted database queries here; nothing runs
        // until the shared query executes them.
        var sections = Queryable.Queryable.ActiveWorkgroupsSections(workgroup, workgroupsSectionsView);

        return await IssuesFromWorkgroupSectionsQuery
            .ExecuteAsync(
                readContext,
                workgroup,
                sections,
                attachmentThumbnailsUrlGenerator,
                userId);
    }
}
