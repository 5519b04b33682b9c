/*
 * Unpins a workgroup for the user of this profile when that user loses access to it, reacting to
 * two domain events. Deleting a workgroup always unpins it. Removing a member unpins only when the
 * removed member is this user. Both paths send the same UnpinWorkgroup command, with _user.UserId
 * as the owner.
 */
using TaskManager.Application;
using TaskManager.Application.WorkgroupsOrders;
using TaskManager.Domain.Workgroups.Events.WorkgroupDeleted;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberRemoved;
using TaskManager.EventSourcing.Commands;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Client.Api.Workgroups.Policies;

using Common = TaskManager.Common;

public class UnpinLostAccessWorkgroupPolicy :
    IHandleDomainEvent<WorkgroupDeletedV1>,
    IHandleDomainEvent<WorkgroupMemberRemovedV2>
{
    private readonly IDispatchCommand _commands;
    private readonly UserProfile _user;

    public UnpinLostAccessWorkgroupPolicy(IDispatchCommand commands, UserProfile user)
    {
        _commands = commands;
        _user = user;
    }

    public void Handle(WorkgroupDeletedV1 domainEvent)
    {
        Unpin(domainEvent.Id);
    }

    public void Handle(WorkgroupMemberRemovedV2 domainEvent)
    {
        if (domainEvent.RemovedMemberUserId != _user.UserId) return; // another member was removed

        Unpin(domainEvent.WorkgroupId);
    }

    private void Unpin(Common.Id<Domain.Workgroups.Workgroup> workgroupId)
    {
        // .Wait() blocks until the command is dispatched because Handle is synchronous. A dispatch
        // failure surfaces from Handle as an AggregateException.
        _commands.SendAsync(new UnpinWorkgroup
        {
            WorkgroupId = workgroupId,
            OwnerUserId = _user.UserId
        }).Wait();
    }

    public string HandlerType => nameof(UnpinLostAccessWorkgroupPolicy);
}
