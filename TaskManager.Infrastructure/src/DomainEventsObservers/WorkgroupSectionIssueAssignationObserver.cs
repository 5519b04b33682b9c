/*
 * Projects issue and workgroup events into records, one per workgroup and issue, that hold which
 * workgroup section the issue sits in and since when. Events naming both a workgroup and an issue
 * reach a single record through a "workgroupId:issueId" view id. Issue-wide events reach every
 * record of the issue through SectionAssignationByIssueId. A null SectionId marks the completed
 * section, and the "unassigned" id marks issues with no chosen section. State-change events move a
 * record from the completed section back to unassigned when the issue's new state is anything but
 * Completed. Every change goes through the shared projection writer, which receives the event
 * along with the specification.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events.IssueArchived;
using TaskManager.Domain.Issues.Events.IssueAssigneeInvitationCancelled;
using TaskManager.Domain.Issues.Events.IssueCreated;
using TaskManager.Domain.Issues.Events.IssueCycleRemoved;
using TaskManager.Domain.Issues.Events.IssueCycleSet;
using TaskManager.Domain.Issues.Events.IssueDelegationReverted;
using TaskManager.Domain.Issues.Events.IssueDeleted;
using TaskManager.Domain.Issues.Events.IssueMarkedAsActive;
using TaskManager.Domain.Issues.Events.IssueRepeated;
using TaskManager.Domain.Issues.Events.IssueReopened;
using TaskManager.Domain.Issues.Events.WorkgroupAttachedToIssue;
using TaskManager.Domain.Issues.Events.WorkgroupDetachedFromIssue;
using TaskManager.Domain.Issues.Events.WorkgroupSectionDetached;
using TaskManager.Domain.Issues.Events.WorkgroupSectionSet;
using TaskManager.Domain.Workgroups;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Workgroups.Views;
using IEvent = TaskManager.EventSourcing.IEvent;

namespace TaskManager.Infrastructure.DomainEventsObservers
{
    public class WorkgroupSectionIssueAssignationObserver : UserDomainEventsObserver<WorkgroupSectionIssueAssignationObserver>
    {
        /// <summary>
        /// This section id is stored for issues without a chosen section. It is distinct from null,
        /// which IsOnCompletedSection treats as the completed section.
        /// </summary>
        private const string UnassignedSectionId = "unassigned";

        private readonly MaterializedViewProjectionWriter<WorkgroupSectionIssueAssignationView> _writer;

        public WorkgroupSectionIssueAssignationObserver(UserProfile userProfile, MaterializedViewProjectionWriter<WorkgroupSectionIssueAssignationView> writer) : base(userProfile)
        {
            _writer = writer;
        }

        public void When(WorkgroupAttachedToIssueV1 workgroupAttachedToIssue)
        {
            _writer.Initialize(new SectionAssignationByViewId(workgroupAttachedToIssue.WorkgroupId, workgroupAttachedToIssue.IssueId),
                (view, e) =>
                {
                    // The view id comes from the same BuildViewId that the specification uses, so
                    // later lookups by workgroup and issue match this record.
                    view.ViewId = SectionAssignationByViewId.BuildViewId(e.WorkgroupId.Value, e.IssueId.Value);
                    view.WorkgroupId = e.WorkgroupId.Value;
                    view.IssueId = e.IssueId.Value;
                    // A newly attached workgroup starts the issue in the unassigned section,
                    // stamped with the event time.
                    MoveToUnassignedSection(view, e.OccuredAt);
                }, workgroupAttachedToIssue);
        }

        public void When(WorkgroupSectionSetV1 sectionSet)
        {
            _writer.Initialize(new SectionAssignationByViewId(sectionSet.WorkgroupId, sectionSet.IssueId),
                (view, e) =>
                {
                    view.ViewId = SectionAssignationByViewId.BuildViewId(e.WorkgroupId.Value, e.IssueId.Value);
                    view.WorkgroupId = e.WorkgroupId.Value;
                    view.IssueId = e.IssueId.Value;
                    view.SectionId = e.SectionId.Value;
                    // Unlike attachment, this handler takes both the section and the timestamp
                    // from the event itself.
                    view.AttachedAt = e.AttachedAt;
                }, sectionSet);
        }

        public void When(IssueArchivedV5 issueArchived)
        {
            // An archived issue without a workgroup has no assignation record to touch.
            if (!issueArchived.WorkgroupId.HasValue)
            {
                return;
            }

            _writer.Initialize(new SectionAssignationByViewId(issueArchived.WorkgroupId.Value, issueArchived.Id),
                (view, e) =>
                {
                    view.ViewId = SectionAssignationByViewId.BuildViewId(e.WorkgroupId.Value, e.Id.Value);
                    view.WorkgroupId = e.WorkgroupId.Value;
                    view.IssueId = e.Id.Value;

                    // There are three cases. An explicit section from the event wins. Otherwise a
                    // non-completed issue goes to unassigned. Otherwise a completed issue falls to
                    // the completed (null) section, unless the record is already unassigned, in
                    // which case it stays there.
                    if (e.WorkgroupSectionId.HasValue)
                    {
                        // AttachedAt is refreshed only when the section actually changes, so
                        // re-applying the same section keeps the earlier time.
                        if (view.SectionId != e.WorkgroupSectionId.Value.Value)
                        {
                            view.SectionId = e.WorkgroupSectionId.Value.Value;
                            view.AttachedAt = e.OccuredAt;
                        }
                    }
                    else if (IsActiveIssue(e.CurrentState))
                    {
                        // A record that is already unassigned keeps its existing AttachedAt
                        // instead of being re-stamped.
                        if (view.SectionId != UnassignedSectionId)
                        {
                            MoveToUnassignedSection(view, e.OccuredAt);
                        }
                    }
                    else if (view.SectionId != UnassignedSectionId)
                    {
                        // Clearing the section leaves AttachedAt as it was.
                        view.SectionId = null;
                    }

                    // This ensures a timestamp on a record that reached this point without one,
                    // for example a completed issue placed straight into the null section.
                    if (view.AttachedAt == default)
                    {
                        view.AttachedAt = e.OccuredAt;
                    }
                }, issueArchived);
        }

        public void Revert(WorkgroupAttachedToIssueV1 assignationCreated)
        {
            _writer.Remove(new SectionAssignationByViewId(assignationCreated.WorkgroupId, assignationCreated.IssueId), assignationCreated);
        }

        /// <summary>
        /// Reverting issue creation or archiving drops the records of that issue in every
        /// workgroup, not just one.
        /// </summary>
        public void Revert(IssueCreatedV3 issueCreated)
        {
            _writer.RemoveAll(new SectionAssignationByIssueId(issueCreated.Id), issueCreated);
        }

        public void Revert(IssueArchivedV5 issueArchived)
        {
            _writer.RemoveAll(new SectionAssignationByIssueId(issueArchived.Id), issueArchived);
        }

        /// <summary>
        /// Detaching the section sends the issue to the completed (null) section rather than to
        /// unassigned, and AttachedAt is left unchanged.
        /// </summary>
        public void When(WorkgroupSectionDetachedV1 sectionDetached)
        {
            _writer.Update(new SectionAssignationByViewId(sectionDetached.WorkgroupId, sectionDetached.IssueId),
                (view, e) =>
                {
                    view.SectionId = null;
                }, sectionDetached);
        }

        /// <summary>
        /// Only the record for this workgroup and issue is targeted, so other workgroups' records
        /// of the issue stay.
        /// </summary>
        public void When(WorkgroupDetachedFromIssueV1 workgroupDetached)
        {
            _writer.Remove(new SectionAssignationByViewId(workgroupDetached.WorkgroupId, workgroupDetached.IssueId), workgroupDetached);
        }

        public void When(IssueDeletedV1 issueDeleted)
        {
            // The specification selects by issue id alone, so it matches the issue's records in
            // every workgroup.
            _writer.Remove(new SectionAssignationByIssueId(issueDeleted.IssueId), issueDeleted);
        }

        /// <summary>
        /// This handler and the state-change handlers below share one rule. A record in the
        /// completed section returns to unassigned, stamped with the event time, when the issue's
        /// resulting state is not Completed. Records in any other section are left alone.
        /// </summary>
        public void When(IssueMarkedAsActiveV4 issueMarkedAsActive)
        {
            _writer.Update(new SectionAssignationByIssueId(issueMarkedAsActive.IssueId),
                (view, e) =>
                {
                    if (IsOnCompletedSection(view) && IsActiveIssue(e.State))
                    {
                        MoveToUnassignedSection(view, e.OccuredAt);
                    }
                }, issueMarkedAsActive);
        }

        public void When(IssueDelegationRevertedV2 delegationReverted)
        {
            _writer.Update(new SectionAssignationByIssueId(delegationReverted.IssueId),
                (view, e) =>
                {
                    if (IsOnCompletedSection(view) && IsActiveIssue(e.State))
                    {
                        MoveToUnassignedSection(view, e.OccuredAt);
                    }
                }, delegationReverted);
        }

        public void When(IssueAssigneeInvitationCancelledV1 assigneeInvitationCancelled)
        {
            _writer.Update(new SectionAssignationByIssueId(assigneeInvitationCancelled.IssueId),
                (view, e) =>
                {
                    if (IsOnCompletedSection(view) && IsActiveIssue(e.State))
                    {
                        MoveToUnassignedSection(view, e.OccuredAt);
                    }
                }, assigneeInvitationCancelled);
        }

        public void When(IssueReopenedV1 issueReopened)
        {
            _writer.Update(new SectionAssignationByIssueId(issueReopened.IssueId),
                (view, e) =>
                {
                    // Reopen and repeat events carry the resulting state as TargetState rather
                    // than State.
                    if (IsOnCompletedSection(view) && IsActiveIssue(e.TargetState))
                    {
                        MoveToUnassignedSection(view, e.OccuredAt);
                    }
                }, issueReopened);
        }

        public void When(IssueRepeatedV3 issueRepeated)
        {
            _writer.Update(new SectionAssignationByIssueId(issueRepeated.IssueId),
                (view, e) =>
                {
                    if (IsOnCompletedSection(view) && IsActiveIssue(e.TargetState))
                    {
                        MoveToUnassignedSection(view, e.OccuredAt);
                    }
                }, issueRepeated);
        }

        public void When(IssueCycleSetV2 issueCycleSet)
        {
            // A cycle change without a new state leaves sections as they are. Returning here also
            // keeps the lambda from reading NewState.Value when it is empty.
            if (!issueCycleSet.NewState.HasValue)
            {
                return;
            }

            _writer.Update(new SectionAssignationByIssueId(issueCycleSet.IssueId),
                (view, e) =>
                {
                    if (IsOnCompletedSection(view) && IsActiveIssue(e.NewState.Value))
                    {
                        MoveToUnassignedSection(view, e.OccuredAt);
                    }
                }, issueCycleSet);
        }

        public void When(IssueCycleRemovedV3 cycleRemoved)
        {
            _writer.Update(new SectionAssignationByIssueId(cycleRemoved.IssueId),
                (view, e) =>
                {
                    if (IsOnCompletedSection(view) && IsActiveIssue(e.NewState))
                    {
                        MoveToUnassignedSection(view, e.OccuredAt);
                    }
                }, cycleRemoved);
        }

        /// <summary>
        /// A null SectionId stands for the completed section, so this is also true for a record
        /// cleared by section detachment.
        /// </summary>
        private static bool IsOnCompletedSection(WorkgroupSectionIssueAssignationView view) => view.SectionId == null;

        private static bool IsActiveIssue(IssueState state) => state != IssueState.Completed;

        /// <summary>
        /// The section change is always paired with a new AttachedAt, so the timestamp reflects
        /// entry into the unassigned section.
        /// </summary>
        private static void MoveToUnassignedSection(WorkgroupSectionIssueAssignationView view, DateTime movedAt)
        {
            view.SectionId = UnassignedSectionId;
            view.AttachedAt = movedAt;
        }

        private class SectionAssignationByViewId : IViewByIdSpecification<WorkgroupSectionIssueAssignationView>
        {
            public SectionAssignationByViewId(Id<Workgroup> workgroupId, Id<Issue> issueId)
            {
                ViewId = new ViewId(BuildViewId(workgroupId, issueId));
            }

            /// <summary>
            /// The two id values are joined with a colon: a workgroup id value 7 and an issue id
            /// value 42 give "7:42".
            /// </summary>
            public static string BuildViewId(Id<Workgroup> workgroupId, Id<Issue> issueId) => $"{workgroupId.Value}:{issueId.Value}";

            public Expression<Func<WorkgroupSectionIssueAssignationView, bool>> Expression => x => x.ViewId == ViewId.Value;
            public ViewId ViewId { get; }
        }

        /// <summary>
        /// The same issue-id test is offered twice, once as an expression and once as a plain
        /// delegate, so the writer can select all of an issue's records either way.
        /// </summary>
        private class SectionAssignationByIssueId : IViewSpecification<WorkgroupSectionIssueAssignationView>
        {
            private readonly Id<Issue> _issueId;

            public SectionAssignationByIssueId(Id<Issue> issueId)
            {
                _issueId = issueId;
            }

            public Expression<Func<WorkgroupSectionIssueAssignationView, bool>> Expression => x => x.IssueId == _issueId.Value;
            public Func<WorkgroupSectionIssueAssignationView, bool> Filter => x => x.IssueId == _issueId.Value;
        }

        /// <summary>
        /// Selects the records of one workgroup that sit in a given section. Its expression and its
        /// delegate test the same two conditions.
        /// </summary>
        private class SectionAssignationBySection : IViewSpecification<WorkgroupSectionIssueAssignationView>
        {
            private readonly Id<Workgroup> _workgroupId;
            private readonly Id<WorkgroupSection> _sectionId;

            public SectionAssignationBySection(Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId)
            {
                _workgroupId = workgroupId;
                _sectionId = sectionId;
            }

            public Expression<Func<WorkgroupSectionIssueAssignationView, bool>> Expression => x => x.WorkgroupId == _workgroupId.Value && x.SectionId == _sectionId.Value;
            public Func<WorkgroupSectionIssueAssignationView, bool> Filter => x => x.WorkgroupId == _workgroupId.Value && x.SectionId == _sectionId.Value;
        }
    }
}
