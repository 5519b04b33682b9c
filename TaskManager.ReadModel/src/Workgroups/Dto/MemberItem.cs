/*
 * A workgroup member for output: collaborator data plus a role that Json.NET writes as the enum's
 * name rather than its number.
 */
using Newtonsoft.Json.Converters;
using TaskManager.ReadModel.Common;

namespace TaskManager.ReadModel.Workgroups.Dto;

public class MemberItem
{
    public CollaboratorData? Collaborator { get; set; }

    [Newtonsoft.Json.JsonConverter(typeof(StringEnumConverter))]
    public WorkgroupMemberRole Role { get; set; }
}
