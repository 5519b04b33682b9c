/*
 * Event recording that one user pinged another on an issue, with the issue creator also named.
 * GetIssueId exposes the issue id for the IChangeIssueNotifications interface.
 */
using TaskManager.EventSourcing.Events;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.Common;

namespace TaskManager.Domain.IssuePings.Events;

public class IssueUserPingedV2 : DomainEvent, IChangeIssueNotifications
{
    /// <summary>
    /// Id alone has a public setter, so code outside the class can change it after construction.
    /// </summary>
    public Id<IssuePings> Id { get; set; }
    public Id<Issue> IssueId { get; protected set; }
    public Id<User> IssueCreatorUserId { get; protected set; }
    public Id<User> PingingUserId { get; protected set; }
    public Id<User> PingedUserId { get; protected set; }

    protected IssueUserPingedV2()
    {
        
    }

    public IssueUserPingedV2(Id<IssuePings> id, Id<User> issueCreatorUserId, Id<Issue> issueId, Id<User> pingingUserId, Id<User> pingedUserId)
    {
        Id = id;
        IssueId = issueId;
        IssueCreatorUserId = issueCreatorUserId;
        PingingUserId = pingingUserId;
        PingedUserId = pingedUserId;
    }

    /// <summary>
    /// Same as the five-argument constructor, then passes the source event to
    /// CloneCommonProperties.
    /// </summary>
    public IssueUserPingedV2(Id<IssuePings> id, Id<User> issueCreatorUserId, Id<Issue> issueId, Id<User> pingingUserId, Id<User> pingedUserId, IDomainEvent @event) : this(
        id, issueCreatorUserId, issueId, pingingUserId, pingedUserId)
    {
        CloneCommonProperties(@event);
    }

    public Id<Issue> GetIssueId() => IssueId;
}
