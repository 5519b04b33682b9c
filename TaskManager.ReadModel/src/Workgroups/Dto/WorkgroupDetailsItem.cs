/*
 * The detailed shape of a workgroup: members, sections, section order, avatar, pin time and the
 * ids of its active and resolved issue sections. The collections start as empty arrays, so an item
 * that is never filled gives empty lists.
 */
namespace TaskManager.ReadModel.Workgroups.Dto;

public class WorkgroupDetailsItem
{
    public IEnumerable<MemberItem>? Members { get; set; } = Array.Empty<MemberItem>();

    public IEnumerable<Section>? Sections { get; set; } = Array.Empty<Section>();

    public IEnumerable<string>? SectionsOrder { get; set; } = Array.Empty<string>();

    public string? Id { get; set; }

    public string? Name { get; set; }

    public string? AvatarColor { get; set; }

    public DateTime? PinnedAt { get; set; }

    public string? ActiveIssuesSectionId { get; set; }

    public string? ResolvedIssuesSectionId { get; set; }

    public string? AvatarPath { get; set; }
}
