/*
 * Loads the workgroups with the given ids and turns each into a details item with its pin time,
 * sections and members. One database query pairs each workgroup with each of its collaborators.
 * Because of DefaultIfEmpty, a workgroup with no collaborators still gives one row, with a null
 * collaborator. Each row carries the workgroup's sections. Pins are read into a dictionary, and
 * the rows are then grouped in memory by workgroup id.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Workgroups.Dto;
using TaskManager.ReadModel.Workgroups.Views;
using TaskManager.ReadModel.WorkgroupsOrders.Views;

namespace TaskManager.ReadModel.Workgroups;

public class WorkgroupsDetailsQuery
    : IAsyncQuery<IReadOnlyCollection<WorkgroupDetailsItem>>
{
    private readonly string[] _workgroupsIds;

    public WorkgroupsDetailsQuery(string[] workgroupsIds)
    {
        _workgroupsIds = workgroupsIds;
    }

    public async Task<IReadOnlyCollection<WorkgroupDetailsItem>> ExecuteAsync(
        IMaterializedViewsReadContext context)
    {
        var rows = await context.Set<WorkgroupView>()
            .Where(x => _workgroupsIds.Contains(x.WorkgroupId))
            .SelectMany(
                x => x.Collaborators!.DefaultIfEmpty(),
                (x, c) => new
                {
                    workgroup = x,
                    collaborator = c,
                    sections = (IEnumerable<WorkgroupSectionsView>?)x.Sections
                })
            .ToListAsync();

        // This reads every pin row, not only the requested ones. ToDictionaryAsync throws if two
        // pin rows share a WorkgroupId.
        var pins = await context.Set<WorkgroupPinView>()
            .ToDictionaryAsync(x => x.WorkgroupId, x => x.PinnedAt);

        return rows.GroupBy(x => x.workgroup.WorkgroupId)
            .Select(g =>
            {
                // Every row in a group carries the same sections, so DistinctBy keeps the first of
                // each SectionId. For example, 3 collaborators and 2 sections give 3 rows and 6
                // section entries, which reduce to 2.
                var sections = g.Where(x => x.sections != null)
                    .SelectMany(x => x.sections!)
                    .DistinctBy(x => x.SectionId)
                    .ToList();

                // SectionsOrder drops sections with Order of zero or less, as well as the active
                // and completed sections. It sorts by Order and breaks ties by SectionId. Members
                // skips the null-collaborator row, so a workgroup with no collaborators gets an
                // empty list, and every member is given the Coworker role.
                var item = new WorkgroupDetailsItem
                {
                    Id = g.Key,
                    Name = g.First().workgroup.Name,
                    AvatarColor = g.First().workgroup.AvatarColor,
                    AvatarPath = g.First().workgroup.AvatarPath,
                    PinnedAt = pins.TryGetValue(g.Key, out var pinnedAt) ? pinnedAt : null,
                    ActiveIssuesSectionId = g.First().workgroup.ActiveSectionId,
                    ResolvedIssuesSectionId = g.First().workgroup.CompletedSectionId,
                    SectionsOrder = sections
                        .Where(s => s.Order > 0
                                    && s.SectionId != g.First().workgroup.ActiveSectionId
                                    && s.SectionId != g.First().workgroup.CompletedSectionId)
                        .OrderBy(s => s.Order)
                        .ThenBy(s => s.SectionId)
                        .Select(s => s.SectionId)
                        .ToList(),
                    Sections = sections
                        .Select(s => new Section(
                            s.SectionId, s.Name, !s.IsEditable, s.CreatedAt))
                        .ToList(),
                    Members = g.Where(x => x.collaborator != null)
                        .Select(x => new MemberItem
                        {
                            Collaborator = CollaboratorDto.Map(x.collaborator),
                            Role = WorkgroupMemberRole.Coworker
                        })
                        .ToList(),
                };
                return item;
            })
            .ToList();
    }
}
