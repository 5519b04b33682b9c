/*
 * Request body listing a workgroup's section ids in their new order.
 */
using TaskManager.Common;

namespace TaskManager.Client.Api.Workgroups.Models;

public class SetWorkgroupSectionsOrderModel
{
    public Id<Domain.Workgroups.WorkgroupSection>[] SectionsOrder { get; set; } = default!;
}
