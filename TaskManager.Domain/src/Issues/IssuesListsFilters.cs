/*
 * Predicates deciding which personal list an issue falls into for one user. GetListsNames first
 * requires the user to be requester or assignee, then tries the predicates in a fixed order and
 * keeps only the first match, so an issue gets at most one list name even when several predicates
 * hold.
 */
using TaskManager.Common;
using TaskManager.Common.Extensions.Enum;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public static class IssuesListsFilters
{
    /// <summary>
    /// Simple mode, assigned to the user, open, unlocked, undelayed and not deleted; a pending
    /// invitation excludes the issue only when the user also requested it.
    /// </summary>
    public static Func<IProvideIssueListData, Id<User>, bool> MyIssues
    {
        get
        {
            return (x, userId) =>
                x.ManagementMode == ManagementMode.Simple &&
                !x.IsLocked &&
                x.State == IssueState.Open &&
                x.AssigneeId == userId &&
                (!(x.RequesterId == userId) || x.AssigneeInvitationId is null) &&
                x.Delay == null &&
                !x.IsDeleted;
        }
    }

    /// <summary>
    /// Advanced-mode issues with stage null or None; any pending invitation excludes them, whoever
    /// the requester is.
    /// </summary>
    public static Func<IProvideIssueListData, Id<User>, IssueLifecycleStage?, bool> Unplanned
    {
        get
        {
            return (x, userId, stage) =>
                x.ManagementMode == ManagementMode.Advanced &&
                !x.IsLocked &&
                x.State == IssueState.Open &&
                x.AssigneeId == userId &&
                x.AssigneeInvitationId is null &&
                x.Delay is null &&
                stage is null or IssueLifecycleStage.None &&
                !x.IsDeleted;
        }
    }

    public static Func<IProvideIssueListData, Id<User>, IssueLifecycleStage?, bool> Later
    {
        get
        {
            return (x, userId, stage) => Planned(x, userId, stage) &&
                                         stage == IssueLifecycleStage.Anytime;
        }
    }

    // ReSharper disable once InconsistentNaming
    private static Func<IProvideIssueListData, Id<User>, IssueLifecycleStage?, bool> Planned
    {
        get
        {
            // Shared by Later, Soon, Tomorrow and Today: the MyIssues test in Advanced mode with a
            // non-null stage; stage None passes here but fits none of those four lists.
            return (x, userId, stage) =>
                x.ManagementMode == ManagementMode.Advanced &&
                !x.IsLocked &&
                x.State == IssueState.Open &&
                x.AssigneeId == userId &&
                (!(x.RequesterId == userId) || x.AssigneeInvitationId is null) &&
                x.Delay == null &&
                stage != null &&
                !x.IsDeleted;
        }
    }

    public static Func<IProvideIssueListData, Id<User>, IssueLifecycleStage?, bool> Soon
    {
        get
        {
            // Tomorrow and Today below differ from this only in the stage compared.
            return (x, userId, stage) => stage == IssueLifecycleStage.Soon &&
                                         !x.IsLocked &&
                                         Planned(x, userId, stage);
        }
    }

    public static Func<IProvideIssueListData, Id<User>, IssueLifecycleStage?, bool> Tomorrow
    {
        get
        {
            return (x, userId, stage) => stage == IssueLifecycleStage.Tomorrow &&
                                         !x.IsLocked &&
                                         Planned(x, userId, stage);
        }
    }

    public static Func<IProvideIssueListData, Id<User>, IssueLifecycleStage?, bool> Today
    {
        get
        {
            return (x, userId, stage) => stage == IssueLifecycleStage.Today &&
                                         !x.IsLocked &&
                                         Planned(x, userId, stage);
        }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the alternatives are: non-cyclic, open and held by a
    /// TimeBasedDelay, or cyclic and in review or resolved.
    /// </summary>
    public static Func<IProvideIssueListData, Id<User>, bool> Delayed
    {
        get
        {
            return (x, userId) =>
                x.AssigneeId == userId &&
                !x.IsLocked &&
                (!IsCyclic(x: x) &&
                 x.State == IssueState.Open &&
                 x.Delay is TimeBasedDelay ||
                 IsCyclic(x: x) && x.State.In(IssueState.InReview, IssueState.Resolved)) &&
                !x.IsDeleted;
        }
    }

    /// <summary>
    /// Any of three cases, issue not deleted: self-assigned, non-cyclic and resolved; delegated to
    /// the user and resolved or in review; or delegated, non-cyclic, resolved and requested by the
    /// user. The first case ignores userId; GetListsNames checks collaboration beforehand.
    /// </summary>
    public static Func<IProvideIssueListData, Id<User>, bool> Resolved
    {
        get
        {
            return (x, userId) =>
                (IsAssignedToRequester(x: x) && !IsCyclic(x: x) && x.State == IssueState.Resolved ||
                 IsDelegated(x: x) &&
                 IsAssignee(x: x, userId: userId) &&
                 x.State.In(IssueState.Resolved, IssueState.InReview) ||
                 IsDelegated(x: x) &&
                 !IsCyclic(x: x) &&
                 IsRequester(x: x, userId: userId) &&
                 x.State == IssueState.Resolved) &&
                !x.IsDeleted;
        }
    }

    /// <summary>
    /// The user must be the requester; the issue counts when assigned to someone else or when it
    /// has a pending invitation with a designated acceptor, so a self-assigned issue can still
    /// qualify. Resolved issues stay only if cyclic.
    /// </summary>
    public static Func<IProvideIssueListData, Id<User>, IIssueAssigneeInvitation?, bool> Delegated
    {
        get
        {
            return (x, userId, assigneeInvitation) =>
                IsRequester(x: x, userId: userId) &&
                (IsDelegated(x: x) || x is { AssigneeInvitationId: not null } &&
                    assigneeInvitation is { DesignatedAcceptorUserId: not null }) &&
                !x.IsLocked &&
                (x.State != IssueState.Resolved || IsCyclic(x: x)) &&
                !x.IsDeleted;
        }
    }

    /// <summary>
    /// Example: an advanced, open, unlocked, undelayed issue assigned to the user at stage Today
    /// fails MyIssues on mode, Unplanned on stage, and Later, Soon and Tomorrow on the stage
    /// compare, so the result is Today. A collaborator matching nothing gets no names but a true
    /// flag.
    /// </summary>
    public static IssueListsInfo GetListsNames(
        IProvideIssueListData item,
        Id<User> userId,
        IssueLifecycleStage? stage,
        IIssueAssigneeInvitation? assigneeInvitation
    )
    {
        if (!IsIssueCollaborator(x: item, userId: userId))
        {
            // No predicate runs for a non-collaborator.
            return new IssueListsInfo();
        }

        var listNames = new List<string>();
        if (MyIssues(item, userId))
        {
            listNames.Add(item: "MyIssues");
        }
        else if (Unplanned(item, userId, stage))
        {
            listNames.Add(item: "Unplanned");
        }
        else if (Later(item, userId, stage))
        {
            listNames.Add(item: "Later");
        }
        else if (Soon(item, userId, stage))
        {
            listNames.Add(item: "Soon");
        }
        else if (Tomorrow(item, userId, stage))
        {
            listNames.Add(item: "Tomorrow");
        }
        else if (Today(item, userId, stage))
        {
            listNames.Add(item: "Today");
        }
        else if (Delegated(item, userId, assigneeInvitation))
        {
            listNames.Add(item: "Delegated");
        }
        else if (Delayed(item, userId))
        {
            listNames.Add(item: "Delayed");
        }
        else if (Resolved(item, userId))
        {
            listNames.Add(item: "Resolved");
        }

        return new IssueListsInfo(listNames: listNames);
    }

    /// <summary>
    /// A deleted issue never counts as cyclic, even with a CycleId.
    /// </summary>
    private static bool IsCyclic(IProvideIssueListData x)
    {
        return !x.IsDeleted && x.CycleId is not null;
    }

    /// <summary>
    /// IsAssignedToRequester below is the exact negation.
    /// </summary>
    private static bool IsDelegated(IProvideIssueListData x)
    {
        return x.AssigneeId != x.RequesterId;
    }

    private static bool IsAssignedToRequester(IProvideIssueListData x)
    {
        return x.RequesterId == x.AssigneeId;
    }

    private static bool IsRequester(IProvideIssueListData x, Id<User> userId)
    {
        return x.RequesterId == userId;
    }

    private static bool IsAssignee(IProvideIssueListData x, Id<User> userId)
    {
        return x.AssigneeId == userId;
    }

    private static bool IsIssueCollaborator(IProvideIssueListData x, Id<User> userId)
    {
        return IsRequester(x: x, userId: userId) || IsAssignee(x: x, userId: userId);
    }
}
