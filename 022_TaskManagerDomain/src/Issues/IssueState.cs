using System;

namespace TaskManager.Domain.Issues;

/// <summary>
/// Pending is 0, so a default IssueState reads as the obsolete Pending.
/// </summary>
public enum IssueState
{
    /// <summary>
    /// Invitation-related state
    /// </summary>
    [Obsolete("Use issue assignee invitation")]
    Pending = 0,

    Open = 1,

    /// <summary>
    /// Invitation-related state
    /// </summary>
    [Obsolete("Use issue assignee invitation")]
    Rejected = 2,

    InReview = 3,

    Resolved = 4,
}
