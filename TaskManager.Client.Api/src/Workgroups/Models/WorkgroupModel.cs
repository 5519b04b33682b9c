/*
 * Request body for a workgroup's name and avatar color. StringRange limits AvatarColor to the
 * eight listed names.
 */
using TaskManager.Infrastructure.ModelValidation;

namespace TaskManager.Client.Api.Workgroups.Models;

public class WorkgroupModel
{
    public string Name { get; set; } = default!;

    [StringRange(AllowedValues = ["yellow", "green", "teal", "aqua", "cornflower", "purple", "pink", "rose"])]
    public string AvatarColor { get; set; } = default!;
}
