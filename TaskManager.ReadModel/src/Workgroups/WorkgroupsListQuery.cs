/*
 * Builds the workgroup list, optionally limited to given workgroup ids. ExecuteAsync first loads
 * the sections, grouped per workgroup, and all pins into in-memory dictionaries. It then runs one
 * joined query over workgroups, members and collaborators and groups the rows in memory into one
 * item per workgroup. A workgroup without at least one member whose collaborator row matches does
 * not appear, because the joins are inner joins.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Workgroups.Dto;
using TaskManager.ReadModel.Workgroups.Views;
using TaskManager.ReadModel.WorkgroupsOrders.Views;

namespace TaskManager.ReadModel.Workgroups;

public class WorkgroupsListQuery : IAsyncQuery<IEnumerable<WorkgroupListItem>>
{
    /// <summary>
    /// Null applies no filter. An empty collection matches no workgroup, so the result is empty.
    /// </summary>
    private readonly IReadOnlyCollection<string>? _workgroupsIds;

    public WorkgroupsListQuery(IReadOnlyCollection<string>? workgroupsIds = null)
    {
        _workgroupsIds = workgroupsIds;
    }

    public async Task<IEnumerable<WorkgroupListItem>> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        var workgroups = context.View<WorkgroupView>().AsQueryable();
        var workgroupsSections = context.View<WorkgroupSectionsView>().AsQueryable();

        if (_workgroupsIds is not null)
        {
            workgroups = workgroups.Where(x => _workgroupsIds.Contains(x.WorkgroupId));
            workgroupsSections = workgroupsSections.Where(x => _workgroupsIds.Contains(x.WorkgroupId));
        }

        // Sections are loaded once and grouped by workgroup id, so each list item reads its own
        // from memory instead of issuing a query.
        var sectionsByWorkgroup = (await workgroupsSections.ToListAsync())
            .GroupBy(x => x.WorkgroupId)
            .ToDictionary(x => x.Key, x => x.ToList());

        // Pins are not filtered by the id list, and ToDictionary rejects a second pin row for the
        // same workgroup id.
        var pins = (await context.View<WorkgroupPinView>().AsQueryable()
            .ToListAsync())
            .ToDictionary(p => p.WorkgroupId, p => p.PinnedAt);

        // Each row is one member of a workgroup together with that member's collaborator record,
        // so a workgroup with three matched members yields three rows.
        var members = await (
            from w in workgroups
            join m in context.View<WorkgroupMemberView>().AsQueryable()
                on w.WorkgroupId equals m.WorkgroupId
            join c in context.View<CollaboratorDto>().AsQueryable()
                on m.MemberUserId equals c.UserId
            select new
            {
                // Anonymous types compare by value across all six fields, which lets GroupBy merge
                // a workgroup's member rows into one group.
                Workgroup = new
                {
                    w.WorkgroupId,
                    w.Name,
                    w.AvatarColor,
                    w.AvatarPath,
                    w.ActiveSectionId,
                    w.CompletedSectionId
                },
                Collaborator = c,
                m.MemberUserId
            }
        ).ToListAsync();

        // For example, sections a (Order 1), b (Order 2), c (Order 0) and the active section x
        // (Order 3) give a SectionsOrder of [a, b]. A workgroup with no pin gets a null PinnedAt,
        // and every member is given the Coworker role.
        var result = members
            .GroupBy(x => x.Workgroup)
            .Select(x => new WorkgroupListItem
            {
                Id = x.Key.WorkgroupId,
                Name = x.Key.Name,
                AvatarColor = x.Key.AvatarColor,
#pragma warning disable CA1305 // Specify IFormatProvider
                AvatarPath = x.Key.AvatarPath,
                PinnedAt = pins.TryGetValue(x.Key.WorkgroupId, out var pinnedAt) ? pinnedAt : null,
                ActiveIssuesSectionId = x.Key.ActiveSectionId,
                ResolvedIssuesSectionId = x.Key.CompletedSectionId,
                SectionsOrder = sectionsByWorkgroup[x.Key.WorkgroupId]
                    .Where(s => s.Order > 0 &&
                                s.SectionId != x.Key.ActiveSectionId &&
                                s.SectionId != x.Key.CompletedSectionId)
                    .OrderBy(s => s.Order)
                    .ThenBy(s => s.SectionId)
                    .Select(s => s.SectionId)
                    .ToList(),

                Sections = sectionsByWorkgroup[x.Key.WorkgroupId]
                    .Select(
                        s => new Section(
                            s.SectionId,
                            s.Name,
                            !s.IsEditable,
                            s.CreatedAt)).ToList(),

                Members = x.Select(
                    member => new MemberItem
                    {
                        Collaborator = CollaboratorDto.Map(member.Collaborator),
                        Role = WorkgroupMemberRole.Coworker
                    })
            });
#pragma warning restore CA1305 // Specify IFormatProvider

        // This is returned without being evaluated, so the items are built each time the caller
        // enumerates the result.
        return result;
    }
}
