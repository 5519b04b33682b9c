/*
 * Request body holding the name of a new workgroup section.
 */
namespace TaskManager.Client.Api.Workgroups.Models;

public class CreateWorkgroupSectionsModel
{
    public string Name { get; set; } = default!;
}
