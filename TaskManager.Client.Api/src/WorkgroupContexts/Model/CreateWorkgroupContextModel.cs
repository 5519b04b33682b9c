/*
 * Request body for creating a workgroup context. The StringRange attribute limits Color to the
 * twelve listed names.
 */
using TaskManager.Infrastructure.ModelValidation;

namespace TaskManager.Client.Api.WorkgroupContexts.Model;

public class CreateWorkgroupContextModel
{
    public string Name { get; set; } = default!;

    [StringRange(AllowedValues = ["gray", "red", "orange", "yellow", "green", "teal", "aqua", "blue", "cornflower", "purple", "pink", "rose"])]
    public string Color { get; set; } = default!;
}
