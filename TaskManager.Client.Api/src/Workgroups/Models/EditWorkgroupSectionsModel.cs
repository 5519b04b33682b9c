/*
 * Request body holding the new name of a workgroup section.
 */
namespace TaskManager.Client.Api.Workgroups.Models;

public class EditWorkgroupSectionsModel
{
    public string Name { get; set; } = default!;
}
