/*
 * The workgroup entry that WorkgroupsListQuery builds. There, SectionsOrder holds only the ids of
 * sections with a positive Order, leaving out the active and resolved sections, while Sections
 * holds every section.
 */
namespace TaskManager.ReadModel.Workgroups.Dto;

public class WorkgroupListItem
{
    public IEnumerable<MemberItem>? Members { get; set; } = Array.Empty<MemberItem>();

    public IEnumerable<Section>? Sections { get; set; } = Array.Empty<Section>();

    public IEnumerable<string>? SectionsOrder { get; set; } = Array.Empty<string>();

    public string? Id { get; set; }

    public string? Name { get; set; }

    public string? AvatarColor { get; set; }

    public string? AvatarPath { get; set; }

    public DateTime? PinnedAt { get; set; }

    public string? ActiveIssuesSectionId { get; set; }

    public string? ResolvedIssuesSectionId { get; set; }
}
