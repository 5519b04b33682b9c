/*
 * Deletes an attachment from the user profile's attachment store when an attachment-removed event
 * arrives, passing the event's attachment id converted to a string as the store key.
 */
using TaskManager.Application;
using TaskManager.Domain.Issues.Events.AttachmentRemoved;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class AttachmentsEventsObserver : UserDomainEventsObserver<AttachmentsEventsObserver>
{
    private readonly UserProfile _profile;
    public AttachmentsEventsObserver(UserProfile profile) : base(profile)
    {
        _profile = profile;
    }
    
    public void When(AttachmentRemovedV1 attachmentRemoved)
    {
        var store = _profile.GetAttachmentsStore();
        store.RemoveAttachment(attachmentRemoved.AttachmentId.ToString());
    }
}
