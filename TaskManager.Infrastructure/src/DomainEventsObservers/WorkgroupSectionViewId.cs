/*
 * Encodes a workgroup id and a section id into one view id of the form workgroup:section, and
 * splits such an id back into its two parts.
 */
using System.Linq;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class WorkgroupSectionViewId
{
    public static ViewId BuildViewId(Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId)
        => new(workgroupId.Value + ":" + sectionId.Value);

    public static Id<Workgroup> ParseWorkgroupId(ViewId viewId)
    {
        var values = viewId.Value.Split(':');
        // Everything before the last colon is the workgroup id, so "w:1:s" parses to workgroup
        // "w:1" and section "s". The id round-trips only when the section id contains no colon.
        return new Id<Workgroup>(string.Join(':', values.Take(values.Length - 1)));
    }

    public static Id<WorkgroupSection> ParseSectionId(ViewId viewId)
        => new(viewId.Value.Split(':').Last());
}
