using TaskManager.Domain.Workgroups.Events.WorkgroupIssueAssigneeInvitationCreated;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public partial class WorkgroupUpcastingService
{
    /// <summary>
    /// V1 stored no issue id, so V2 gets the default one; the workgroup changes nothing on this event.
    /// </summary>
    private IReadOnlyCollection<IEvent> Upcast(WorkgroupIssueAssigneeInvitationCreatedV1 v1)
    {
        return
        [
            new WorkgroupIssueAssigneeInvitationCreatedV2(v1.Id, v1.InvtitationId, default, v1)
        ];
    }
}
