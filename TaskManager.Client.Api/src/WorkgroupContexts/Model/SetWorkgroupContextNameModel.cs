/*
 * Request body holding a new name for a workgroup context.
 */
namespace TaskManager.Client.Api.WorkgroupContexts.Model;

public class SetWorkgroupContextNameModel
{
    public string Name { get; set; } = default!;
}
