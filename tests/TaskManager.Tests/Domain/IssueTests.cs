/*
 * Exercises the domain model directly, without the program running: issues and their delegation,
 * list assignment, workgroups and their sections, help requests, cycles and issues lists. Each
 * test builds fresh aggregates from the two static user ids and the CollaboratorOf and NewIssue
 * helpers, then calls domain methods. It checks the returned flags, the thrown exception types,
 * the state properties, or the last event of a type the aggregate recorded in MutatingEvents. The
 * only state shared between tests is the pair of read-only ids.
 */
using System.Linq;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Cycles.Exceptions;
using TaskManager.Domain.IssueActivities;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationAttached;
using TaskManager.Domain.Issues.Events.IssueReopened;
using TaskManager.Domain.Issues.Events.IssueResolved;
using TaskManager.Domain.Issues.Exceptions;
using TaskManager.Domain.Issues.Services;
using TaskManager.Domain.IssueHelpRequests;
using TaskManager.Domain.IssueHelpRequests.Exceptions;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.IssuesManagementModes;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Avatars;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Exceptions;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.Domain;

public class IssueTests
{
    /// <summary>
    /// OwnerId is the requester and assignee of every issue NewIssue builds, and the editor of
    /// every collaborator CollaboratorOf builds.
    /// </summary>
    private static readonly Id<User> OwnerId = new("owner");
    private static readonly Id<User> AssigneeUserId = new("assignee");

    /// <summary>
    /// The user's role on the issue, as the permissions repository hands it to the domain.
    /// </summary>
    private class Requester(Id<User> userId) : IAmIssueRequester
    {
        public Id<User> UserId { get; } = userId;
    }

    /// <summary>
    /// Stands in for the role ProvideHelp takes; the help request test passes one for the owner and
    /// one for the requested helper.
    /// </summary>
    private class Helper(Id<User> userId) : ICanChangeHelpRequest
    {
        public Id<User> UserId { get; } = userId;
    }

    /// <summary>
    /// Derives every field from the user id and name: for user "assignee" and name "Owner", the
    /// collaborator id is "c-assignee" and the display name parts are "Owner", "owner" and "O". The
    /// name must not be empty, or name[..1] throws.
    /// </summary>
    private static Collaborator CollaboratorOf(Id<User> userId, string name, bool isVirtual = false) =>
        CollaboratorBuilder.WithId(new Id<Collaborator>("c-" + userId.Value))
            .ForUser(userId)
            .AsVirtual(isVirtual)
            .WithEmail(name.ToLower() + "@example.com")
            .WithDisplayName(name, new CollaboratorsNamesRegistry.CollaboratorDisplayName(name, name.ToLower(), name[..1]))
            .WithAvatar(null, new AvatarVariant("default"))
            .WithEditor(OwnerId)
            .Build();

    /// <summary>
    /// Each call returns a new open issue with the same id, owned, requested and assigned by
    /// OwnerId, so tests never see each other's changes.
    /// </summary>
    private static Issue NewIssue()
    {
        var owner = CollaboratorOf(OwnerId, "Owner");
        return new Issue(owner, new Issue.Requester(OwnerId), new Issue.Assignee(OwnerId), new Id<Issue>("i1"), Title.Create("Buy milk")!);
    }

    /// <summary>
    /// Enumerable.Last throws when no event of type T was recorded, so a call also fails the test
    /// if the event was never raised.
    /// </summary>
    private static T Last<T>(Issue issue) => issue.MutatingEvents.OfType<T>().Last();

    [Fact]
    public void ResolveAndReopen_RaiseTheirEvents_AndASecondResolveChangesNothing()
    {
        var issue = NewIssue();
        var requester = new Requester(OwnerId);

        // Resolve returns true only when it changes the state; the repeat below returns false and
        // raises nothing new.
        Assert.True(issue.Resolve(requester, ApplicationTime.UtcNow));
        Assert.Equal(IssueState.Resolved, Last<IssueResolvedV4>(issue).State);
        Assert.Equal(IssueState.Resolved, issue.State);
        // A second resolve changes nothing.
        Assert.False(issue.Resolve(requester, ApplicationTime.UtcNow));

        Assert.True(issue.Reopen(requester));
        Assert.Equal(IssueState.Open, Last<IssueReopenedV1>(issue).TargetState);
        Assert.Equal(IssueState.Open, issue.State);
    }

    [Fact]
    public void Delegate_AttachesAnInvitationToTheDesignatedAssignee()
    {
        var issue = NewIssue();
        var stream = new IssueActivityStream(new Id<IssueActivityStream>("s1"), issue.Id);
        var invitationId = new Id<IssueAssigneeInvitation>("inv1");

        // The returned invitation is asserted below to name the assignee's user, while the issue
        // records the same invitation id as pending.
        var invitation = new DelegateIssueService().Delegate(new Requester(OwnerId), issue, null!, stream, invitationId,
            CollaboratorOf(AssigneeUserId, "Assignee"));

        Assert.Equal(invitationId, Last<IssueAssigneeInvitationAttachedV4>(issue).InvitationId);
        Assert.Equal(invitationId, issue.PendingAssigneeInvitationId);
        Assert.Equal(AssigneeUserId, invitation.DesignatedAcceptorUserId);
    }

    [Fact]
    public void IssueWaitingForItsInvitedAssignee_CannotBeResolvedOrDelegatedAgain()
    {
        var issue = NewIssue();
        var requester = new Requester(OwnerId);
        var stream = new IssueActivityStream(new Id<IssueActivityStream>("s1"), issue.Id);
        var service = new DelegateIssueService();
        service.Delegate(requester, issue, null!, stream, new Id<IssueAssigneeInvitation>("inv1"), CollaboratorOf(AssigneeUserId, "Assignee"));

        // While an invitation is pending, Resolve throws instead of returning false, and a second
        // Delegate is refused with its own exception; the state check afterwards shows the refused
        // resolve left the issue open.
        Assert.Throws<IssueWithoutPendingAssigneeInvitationRequired>(() => issue.Resolve(requester, ApplicationTime.UtcNow));
        Assert.Throws<AssigneeAlreadyInvited>(() =>
            service.Delegate(requester, issue, null!, stream, new Id<IssueAssigneeInvitation>("inv2"), CollaboratorOf(AssigneeUserId, "Assignee")));
        Assert.Equal(IssueState.Open, issue.State);
    }

    /// <summary>
    /// Each row maps a mode and stage to one list name: the Simple mode with no stage goes to
    /// MyIssues, and the Advanced mode splits no stage, Today and Anytime into Unplanned, Today and
    /// Later.
    /// </summary>
    [Theory]
    [InlineData(ManagementMode.Simple, IssueLifecycleStage.None, "MyIssues")]
    [InlineData(ManagementMode.Advanced, IssueLifecycleStage.None, "Unplanned")]
    [InlineData(ManagementMode.Advanced, IssueLifecycleStage.Today, "Today")]
    [InlineData(ManagementMode.Advanced, IssueLifecycleStage.Anytime, "Later")]
    public void OpenOwnIssue_GoesOnTheListOfItsModeAndStage(ManagementMode mode, IssueLifecycleStage stage, string list)
    {
        var issue = NewIssue();
        var assignation = IssueListsAssignation.Create(new Id<IssueListsAssignation>("l1"), issue.Id, OwnerId, null!, issue);

        assignation.TryUpdateListsAssignation(OwnerId, mode, issue, stage, null, ApplicationTime.UtcNow);

        // The collection must hold exactly that one list, so an extra list also fails the row.
        Assert.Equal([list], assignation.AssignedLists);
    }

    [Fact]
    public void WorkgroupIssueWithoutASection_IsOrderedInThePredefinedSectionOfItsState()
    {
        var workgroup = new Workgroup(CollaboratorOf(OwnerId, "Owner"), new Id<Workgroup>("w1"), "Home", "",
            PredefinedSections.Create(PredefinedSections.Defaults, ApplicationTime.UtcNow));
        var issue = NewIssue();
        // The issue joins with no section, so its order list follows its state: the active
        // section's list while open, and the completed section's list once resolved.
        issue.AttachWorkgroup(new Requester(OwnerId), workgroup.Id, null);

        Assert.Equal(workgroup.GetSectionOrderListId(workgroup.ActiveSectionId), workgroup.GetIssueOrderListId(issue));
        issue.Resolve(new Requester(OwnerId), ApplicationTime.UtcNow);
        Assert.Equal(workgroup.GetSectionOrderListId(workgroup.CompletedSectionId), workgroup.GetIssueOrderListId(issue));
    }

    [Fact]
    public void VirtualMemberReplacedByARealMemberOfTheGroup_LeavesTheGroupWhenThatMemberIsRemoved()
    {
        var workgroup = new Workgroup(CollaboratorOf(OwnerId, "Owner"), new Id<Workgroup>("w1"), "Home", "",
            PredefinedSections.Create(PredefinedSections.Defaults, ApplicationTime.UtcNow));
        var virtualMember = CollaboratorOf(new Id<User>("virtual"), "Bob", isVirtual: true);
        var realMember = CollaboratorOf(AssigneeUserId, "Bob");
        workgroup.AddMember(OwnerId, virtualMember);
        workgroup.AddMember(OwnerId, realMember);
        // The collaborator is marked as replaced before the workgroup swaps it, so the virtual and
        // the real member are both known when the swap runs.
        virtualMember.ReplaceByReal(realMember);

        workgroup.ReplaceVirtualMember(OwnerId, virtualMember, realMember);
        workgroup.RemoveMember(OwnerId, realMember);

        // The owner belongs to the workgroup from its construction, so only the owner may remain;
        // a leftover virtual member would fail this check.
        Assert.Equal([OwnerId], workgroup.Members);
    }

    [Fact]
    public void RefusedDomainChecks_ThrowTheirOwnException_WithItsMessage()
    {
        var workgroup = new Workgroup(CollaboratorOf(OwnerId, "Owner"), new Id<Workgroup>("w1"), "Home", "",
            PredefinedSections.Create(PredefinedSections.Defaults, ApplicationTime.UtcNow));
        var active = workgroup.ActiveSectionId;

        // Each refusal is checked for both its exception type and its message, which embeds the
        // section id.
        var deletion = Assert.Throws<PredefinedSectionDeletionForbidden>(() => workgroup.DeleteCustomSection(OwnerId, active, ApplicationTime.UtcNow));
        Assert.Equal($"Section {active} is predefined and cannot be deleted", deletion.Message);
        var rename = Assert.Throws<EditableSectionRequired>(() => workgroup.SetCustomSectionName(OwnerId, active, "Doing", ApplicationTime.UtcNow));
        Assert.Equal($"Section {active} is not editable", rename.Message);
        // A day of 30 lies outside the accepted 1 to 28 range, so the constructor throws before a
        // cycle exists.
        var day = Assert.Throws<InvalidDay>(() => new MonthlyCycle(new MonthlyCycleParameters
            { Id = new("c1"), Owner = CollaboratorOf(OwnerId, "Owner"), Issue = NewIssue(), Interval = 1, DayOfMonth = 30 }));
        Assert.Equal("Month value must be between 1 and 28", day.Message);
    }

    [Fact]
    public void ProvideHelp_OnlyByTheRequestedHelper_AndARepeatChangesNothing()
    {
        var issue = NewIssue();
        // The class shares its name with its namespace, which is imported by a using directive, so
        // the type is written in full.
        var helpRequests = new TaskManager.Domain.IssueHelpRequests.IssueHelpRequests(new("h1"), issue.Id);
        helpRequests.RequestHelp(issue, OwnerId, CollaboratorOf(AssigneeUserId, "Helper"));

        // Only the requested helper may provide help: the owner is refused with an exception, the
        // helper's first call returns true and clears HelpRequested, and a repeat returns false.
        Assert.Throws<UserIsNotARequestedHelper>(() => helpRequests.ProvideHelp(new Helper(OwnerId)));
        Assert.True(helpRequests.ProvideHelp(new Helper(AssigneeUserId)));
        Assert.False(helpRequests.HelpRequested);
        Assert.False(helpRequests.ProvideHelp(new Helper(AssigneeUserId)));
    }

    [Fact]
    public void CycleReminderSetTheDayBeforeTheNextOccurrence_FallsOnThatDay()
    {
        var owner = CollaboratorOf(OwnerId, "Owner");
        // Created on Wednesday 22 January 2025: the next occurrence falls on 1 February (monthly,
        // yearly) or on Monday 27 January (weekly); the daily one, created a day later, on 23 January.
        var created = new DateTime(2025, 1, 22, 10, 0, 0);
        Cycle[] cycles =
        [
            new MonthlyCycle(new MonthlyCycleParameters { Id = new("m"), Owner = owner, Issue = NewIssue(), CreationTime = created, Interval = 1, DayOfMonth = 1 }),
            new WeeklyCycle(new WeeklyCycleParameters { Id = new("w"), Owner = owner, Issue = NewIssue(), CreationTime = created, Interval = 1, DaysOfWeek = [DayOfWeek.Monday] }),
            new YearlyCycle(new YearlyCycleParameters { Id = new("y"), Owner = owner, Issue = NewIssue(), CreationTime = created, Interval = 1, Month = 2, DayOfMonth = 1 }),
            new DailyCycle(new DailyCycleParameters { Id = new("d"), Owner = owner, Issue = NewIssue(), CreationTime = created.AddDays(1), Interval = 1 }),
        ];

        foreach (var cycle in cycles)
        {
            var occurrence = cycle.CurrentOccurrence.Date;
            // The reminder is set 15 hours before midnight of the occurrence day, at 09:00 on the
            // day before; the expected value is midnight of that day before, so the stored
            // reminder keeps only the date.
            cycle.SetReminder(owner, occurrence.AddHours(-15), created);
            Assert.Equal(occurrence.AddDays(-1), cycle.CurrentOccurrence.Reminders[OwnerId]);
        }
    }

    [Fact]
    public void YearlyCycleOn29February_FallsOnIt_InTheNextLeapYear()
    {
        // Starting from 1 March of a non-leap year, that year's February has passed and has no
        // 29th, so with an interval of one year the next match is 29 February of the following
        // leap year.
        Assert.Equal(new DateTime(2028, 2, 29), YearlyCycle.GetNextOccurrenceDate(new DateTime(2027, 3, 1), 2, 29, 1));
    }

    [Fact]
    public void IssuesListReloadedFromItsEvents_KeepsThePositionsOfEveryOrderChange()
    {
        var owner = CollaboratorOf(OwnerId, "Owner");
        var list = new IssuesList(owner, new Id<IssuesList>("l1"), "Today");
        // Each call sets one issue's position and is recorded as its own event, so the reload
        // below has two order changes to replay.
        list.SetIssueOrder(owner, new Dictionary<Id<Issue>, int> { [new("a")] = 1 });
        list.SetIssueOrder(owner, new Dictionary<Id<Issue>, int> { [new("b")] = 2 });

        var reloaded = new IssuesList(list.MutatingEvents, list.MutatedVersion);

        // Both sides are sorted by position before comparing, so the order in which the
        // dictionaries enumerate does not matter.
        Assert.Equal(list.IssuesOrder.OrderBy(x => x.Value), reloaded.IssuesOrder.OrderBy(x => x.Value));
    }
}
