/*
 * Deserializes three old-version workgroup events from JSON, upcasts them with
 * WorkgroupUpcastingService and builds a Workgroup from the result. It then checks the event
 * count, that event ids are distinct, and the workgroup's name, members and active section.
 */
using System;
using System.Linq;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Events.WorkgroupCreated;
using TaskManager.Domain.Workgroups.Events.WorkgroupIssueAssigneeInvitationCreated;
using TaskManager.Domain.Workgroups.Events.WorkgroupMemberAdded;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.DomainEventsUpcasting;
using TaskManager.Infrastructure.Events;
using Xunit;

namespace TaskManager.Tests.Infrastructure;

/// <summary>
/// An old workgroup stream, read as stored JSON, goes through the program's workgroup upcaster and
/// rebuilds the workgroup.
/// </summary>
public class WorkgroupUpcastingTests
{
    /// <summary>
    /// Turns stored JSON into the given event type through the program's shared serializer.
    /// </summary>
    private static IEvent Stored(Type type, string json) => EventsSerializer.Instance.Deserialize(type, json);

    [Fact]
    public void OldWorkgroupStream_IsUpcast_AndRebuildsTheWorkgroupWithDefaultSections()
    {
        // Each event id is this constant plus the event's position, so the first is 4294967297.
        const long version1 = 1L << 32;
        IEvent[] stored =
        [
            Stored(typeof(WorkgroupCreatedV1), $$"""{"Id":"wg","Name":"Team","CreatorId":"owner","EventId":{{version1 + 1}}}"""),
            Stored(typeof(WorkgroupMemberAddedV1), $$"""{"WorkgroupId":"wg","MemberUserId":"member","EditorId":"owner","EventId":{{version1 + 2}}}"""),
            Stored(typeof(WorkgroupIssueAssigneeInvitationCreatedV1), $$"""{"Id":"wg","InvtitationId":"inv","EventId":{{version1 + 3}}}"""),
        ];

        var upcast = new WorkgroupUpcastingService().Upcast(stored);
        var workgroup = new Workgroup(upcast, 1);

        // The three stored events come out as seven, and the next check needs every one of them to
        // carry its own event id.
        Assert.Equal(7, upcast.Count);
        Assert.Equal(upcast.Count, upcast.Select(x => x.EventId).Distinct().Count());
        Assert.Equal("Team", workgroup.Name);
        Assert.Equal(["member"], workgroup.Members.Select(x => (string)x));
        Assert.Equal(PredefinedSections.Defaults.ActiveSectionId, workgroup.ActiveSectionId);
    }
}
