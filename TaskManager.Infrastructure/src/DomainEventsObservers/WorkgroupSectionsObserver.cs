/*
 * Keeps the per-section read model of workgroups in step with section events. Each When handler
 * turns one event into an Initialize, Update or Remove call on the materialized view writer. It
 * passes a specification that picks the target rows and, except for removal, a lambda that
 * receives the row and the event. Single-section events find their row by a composite view id
 * built from the workgroup and section ids, while reordering visits every row of the workgroup.
 */
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.Workgroups.Events;
using TaskManager.EventSourcing;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

using System;
using System.Linq.Expressions;

public class WorkgroupSectionsObserver : UserDomainEventsObserver<WorkgroupSectionsObserver>
{
    private readonly MaterializedViewProjectionWriter<WorkgroupSectionsView> _writer;

    public WorkgroupSectionsObserver(
        UserProfile userProfile,
        MaterializedViewProjectionWriter<WorkgroupSectionsView> writer) : base(userProfile)
    {
        _writer = writer;
    }

    public void When(SectionCreatedV1 sectionCreated)
    {
        _writer.Initialize(new SectionByViewId(sectionCreated.WorkgroupId, sectionCreated.SectionId),
            (view, e) =>
            {
                // The stored ViewId uses the same BuildViewId as SectionByViewId, so later rename,
                // list attachment and deletion for this section find this row by key.
                view.ViewId = WorkgroupSectionViewId.BuildViewId(e.WorkgroupId, e.SectionId).Value;
                view.WorkgroupId = e.WorkgroupId.Value;
                view.SectionId = e.SectionId.Value;
                // New sections start at order 0 until a SectionsOrderSetV1 event assigns their
                // position.
                view.Order = 0;
                view.Name = e.Name;
                view.IsEditable = e.IsEditable;
                view.CreatedAt = e.OccuredAt;
            },
            sectionCreated);
    }

    public void When(SectionNameSetV1 nameSet)
    {
        _writer.Update(new SectionByViewId(nameSet.WorkgroupId,
            nameSet.SectionId),
            (view, e) =>
            {
                view.Name = e.Name;
            },
            nameSet);
    }

    public void When(SectionsOrderSetV1 sectionsOrdered)
    {
        _writer.Update(new SectionByWorkgroupId(sectionsOrdered.WorkgroupId),
            (view, e) =>
            {
                // Rows whose section is absent from SectionsOrder keep their previous order. For
                // example, with sections s1 and s2 and orders {s1: 2}, only s1 changes.
                if (e.SectionsOrder.TryGetValue((Id<WorkgroupSection>)view.SectionId, out var order))
                {
                    view.Order = order;
                }
            },
            sectionsOrdered);
    }

    public void When(SectionDeletedV1 sectionDeleted)
    {
        _writer.Remove(new SectionByViewId(
            sectionDeleted.WorkgroupId,
            sectionDeleted.SectionId),
            sectionDeleted);
    }
    public void When(SectionIssuesListAttachedV1 sectionListAttached)
    {
        _writer.Update(
            new SectionByViewId(sectionListAttached.WorkgroupId, sectionListAttached.SectionId),
            (view, e) => view.IssuesListName = e.ListName,
            sectionListAttached);
    }

    private class SectionByViewId : IViewByIdSpecification<WorkgroupSectionsView>
    {
        /// <summary>
        /// The ViewId is the only state kept; Expression compares the row's ViewId against its
        /// value.
        /// </summary>
        public SectionByViewId(Id<Workgroup> workgroupId, Id<WorkgroupSection> sectionId)
        {
            ViewId = WorkgroupSectionViewId.BuildViewId(workgroupId, sectionId);
        }

        public Expression<Func<WorkgroupSectionsView, bool>> Expression
            => x => x.ViewId == ViewId.Value;

        public ViewId ViewId { get; }
    }

    /// <summary>
    /// Used only for reordering, where every section of the workgroup must be visited, so it
    /// supplies a Filter as well as an Expression.
    /// </summary>
    private class SectionByWorkgroupId : IViewSpecification<WorkgroupSectionsView>
    {
        private readonly Id<Workgroup> _workgroupId;

        public SectionByWorkgroupId(Id<Workgroup> workgroupId)
        {
            _workgroupId = workgroupId;
        }

        public Expression<Func<WorkgroupSectionsView, bool>> Expression
            => x => x.WorkgroupId == _workgroupId.Value;

        public Func<WorkgroupSectionsView, bool> Filter
            => x => x.WorkgroupId == _workgroupId.Value;
    }
}
