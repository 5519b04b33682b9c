/*
 * Holds a workgroup id and an optional section id. JSON names the workgroup id workgroupId, as the
 * nested model in IssueDelegationModel does.
 */
using Newtonsoft.Json;
using TaskManager.Common;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Client.Api.Issues.Models;

public class WorkgroupModel
{
    [JsonProperty("workgroupId")]
    public Id<Workgroup>? Id { get; set; }
    public Id<WorkgroupSection>? SectionId { get; set; }
}
