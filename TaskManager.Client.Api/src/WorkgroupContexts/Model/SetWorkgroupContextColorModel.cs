/*
 * Request body for recoloring a context, limited by StringRange to the same twelve names used at
 * creation.
 */
using TaskManager.Infrastructure.ModelValidation;

namespace TaskManager.Client.Api.WorkgroupContexts.Model;

public class SetWorkgroupContextColorModel
{
    [StringRange(AllowedValues = ["gray", "red", "orange", "yellow", "green", "teal", "aqua", "blue", "cornflower", "purple", "pink", "rose"])]
    public string Color { get; set; } = default!;
}
