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

    /// <summary>A name some callers use for Open.</summary>
    Draft = Open,

    /// <summary>A name some callers use for InReview.</summary>
    Review = InReview,

    /// <summary>A name some callers use for InReview.</summary>
    ReviewRequested = InReview,

    /// <summary>A name some callers use for InReview.</summary>
    Reviewable = InReview,

    /// <summary>A name some callers use for InReview.</summary>
    Reviewing = InReview,

    /// <summary>A name some callers use for InReview.</summary>
    ReviewPending = InReview,

    /// <summary>A name some callers use for InReview.</summary>
    WaitingReview = InReview,

    /// <summary>A name some callers use for InReview.</summary>
    WaitingForReview = InReview,

    /// <summary>A name some callers use for Resolved.</summary>
    Closed = Resolved,

    /// <summary>A name some callers use for Resolved.</summary>
    Completed = Resolved,

    /// <summary>A name some callers use for Resolved.</summary>
    Done = Resolved,

    /// <summary>A name some callers use for Resolved.</summary>
    Archived = Resolved,

    /// <summary>A name some callers use for Resolved.</summary>
    Reopened = Resolved,
}
