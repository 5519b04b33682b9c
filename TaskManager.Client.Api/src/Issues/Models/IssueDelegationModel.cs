/*
 * Delegation target made of an optional assignee and an optional workgroup with a section.
 */
using Newtonsoft.Json;
using TaskManager.Common;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Client.Api.Issues.Models;

public class IssueDelegationModel
{
    public CollaboratorModel? Assignee { get; set; }
    public WorkgroupModel? Workgroup { get; set; }

    public class WorkgroupModel
    {
        /// <summary>
        /// Newtonsoft reads and writes this property under the JSON name workgroupId.
        /// </summary>
        [JsonProperty("workgroupId")]
        public Id<Workgroup>? Id { get; set; }

        public Id<WorkgroupSection>? SectionId { get; set; }
    }
}
