/*
 * Returns the issues of one chosen section of a workgroup for the given user, keyed by section id.
 * It narrows the workgroup view and the sections view by id and passes both to the same shared
 * section query that the active-sections query uses.
 */
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.ReadModel.Issues.Queries;

public class IssuesFromSelectedSectionQuery : IAsyncQuery<IssuesBySectionId<WorkgroupOrderedIssueSectionItem>> {
    private readonly string workgroupId;
    private readonly string sectionId;
    private readonly string userId;

    public IssuesFromSelectedSectionQuery(string workgroupId, string sectionId, string userId) {
        this.workgroupId = workgroupId;
        this.sectionId = sectionId;
        this.userId = userId;
    }

    public async Task<IssuesBySectionId<WorkgroupOrderedIssueSectionItem>> ExecuteAsync(
        IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator) {
        var workgroup = readContext.View<WorkgroupView>()
            .Where(x => x.WorkgroupId == workgroupId);

        // Unlike the active-sections query, this filter does not go through
        // ActiveWorkgroupsSections, and a section row must match both the workgroup id and the
        // section id.
        var workgroupSectionsView = readContext.View<WorkgroupSectionsView>()
            .Where(x => x.WorkgroupId == workgroupId && x.SectionId == sectionId);

        return await IssuesFromWorkgroupSectionsQuery
            .ExecuteAsync(
                readContext,
                workgroup,
                workgroupSectionsView,
                attachmentThumbnailsUrlGenerator,
                userId);
    }
}
