/*
 * Holds one notification attached to an issue: an id, a type, a state and a dictionary of extra
 * data. State changes only through Activate and Hide, and Data is never left null.
 */
using TaskManager.Common;

namespace TaskManager.Domain.IssueNotifications;

public class IssueNotification
{
    public Id<IssueNotification> Id { get; private set; }
    public IssueNotificationType Type { get; private set; }
    public IssueNotificationState State { get; private set; }
    public IReadOnlyDictionary<string, object> Data { get; private set; }
    
    public IssueNotification(Id<IssueNotification> id, IssueNotificationType type, IssueNotificationState state, IReadOnlyDictionary<string, object>? data)
    {
        Id = id;
        Type = type;
        State = state;
        // A null data argument becomes an empty dictionary.
        Data = data ?? new Dictionary<string, object>();
    }

    private IssueNotification()
    {
        Data = new Dictionary<string, object>();
    }
    
    public void Activate() => State = IssueNotificationState.Active;
    public void Hide() => State = IssueNotificationState.Hidden;
}
