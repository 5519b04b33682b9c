/*
 * Request body wrapping the member to add to a workgroup.
 */
namespace TaskManager.Client.Api.Workgroups.Models;

public class AddWorkgroupMemberModel
{
    public WorkgroupMemberModel Member { get; set; } = default!;
}
