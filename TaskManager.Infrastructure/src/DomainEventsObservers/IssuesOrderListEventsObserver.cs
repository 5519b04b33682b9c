/*
 * Maintains IssueOrderListItemView rows, one per issue in each named list, each holding the
 * issue's sort position. An order change writes one row for each entry in the event's
 * issue-to-position map, keyed by issue id and list name. A removal deletes a single row, a reset
 * deletes every row of one list, and deleting an issue deletes its rows in every list. Each of the
 * three nested specifications gives the same condition twice, as an Expression and as a plain
 * Filter delegate.
 */
using System;
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Events.IssueDeleted;
using TaskManager.Domain.Issues.Events.IssueOrderChanged;
using TaskManager.Domain.Issues.Events.IssueOrderRemoved;
using TaskManager.Domain.Issues.Events.IssuesOrderReset;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class IssuesOrderListEventsObserver : UserDomainEventsObserver<IssuesOrderListEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<IssueOrderListItemView> _writer;
    private readonly IGenerateIdentifier _idGenerator;

    public IssuesOrderListEventsObserver(MaterializedViewProjectionWriter<IssueOrderListItemView> writer,
        IGenerateIdentifier idGenerator, UserProfile profile) : base(profile)
    {
        _writer = writer;
        _idGenerator = idGenerator;
    }

    /// <summary>
    /// One Initialize call runs per map entry. For example, IssuesOrder {A: 1, B: 2} on list
    /// "Today" writes or refreshes two rows, with SortOrder 1 for A and 2 for B.
    /// </summary>
    public void When(IssueOrderChangedV4 orderChanged)
    {
        foreach (var issueOrder in orderChanged.IssuesOrder)
        {
            var issueListName = orderChanged.Name;
            // A new id is generated for every entry. It is passed as defaultEntityId and is copied
            // into the view only when the view has no Id yet.
            var listId = _idGenerator.Next().ToString();
            _writer.Initialize(
                spec: new IssueOrderListItemViewByIssueIdAndListName(issueOrder.Key, issueListName),
                // ReSharper disable once AccessToForEachVariableInClosure
                applyEvent: (view, e) =>
                {
                    view.IssueId = issueOrder.Key;
                    view.ListName = issueListName;
                    view.SortOrder = issueOrder.Value;

                    // A row that already has an Id keeps it, so reordering an issue already in the
                    // list changes its SortOrder but not its Id.
                    if (string.IsNullOrEmpty(view.Id))
                        view.Id = listId;
                },
                storedEvent: orderChanged,
                defaultEntityId: listId);
        }
    }

    /// <summary>
    /// Only the row for this issue in this one list is removed; the issue's rows in other lists
    /// stay.
    /// </summary>
    public void When(IssueOrderRemovedV1 issueOrderRemoved)
    {
        _writer.Remove(
            spec: new IssueOrderListItemViewByIssueIdAndListName(issueOrderRemoved.IssueId,
                issueOrderRemoved.ListName),
            storedEvent: issueOrderRemoved);
    }

    /// <summary>
    /// RemoveAll matches by list name alone, clearing every issue's position in that list.
    /// </summary>
    public void When(IssuesOrderResetV1 issuesOrderReset)
    {
        _writer.RemoveAll(
            spec: new IssueOrderListItemViewByListName(issuesOrderReset.ListName),
            storedEvent: issuesOrderReset);
    }


    /// <summary>
    /// Matching by issue id alone removes the deleted issue from every list it appeared in.
    /// </summary>
    public void When(IssueDeletedV1 issueDeletedV1)
    {
        _writer.RemoveAll(new IssueOrderListItemViewByIssueId(issueDeletedV1.IssueId), issueDeletedV1);
    }

    /// <summary>
    /// Expression and Filter express the same condition; when one is changed, the other has to
    /// change with it so both select the same rows.
    /// </summary>
    private class IssueOrderListItemViewByIssueIdAndListName : IViewSpecification<IssueOrderListItemView>
    {
        private readonly Id<Issue> _issueId;
        private readonly string _listName;

        public IssueOrderListItemViewByIssueIdAndListName(Id<Issue> issueId, string listName)
        {
            _issueId = issueId;
            _listName = listName;
        }

        public Expression<Func<IssueOrderListItemView, bool>> Expression =>
            view => view.IssueId == _issueId.Value && view.ListName == _listName;

        public Func<IssueOrderListItemView, bool> Filter => view =>
            view.IssueId == _issueId.Value && view.ListName == _listName;
    }

    private class IssueOrderListItemViewByIssueId : IViewSpecification<IssueOrderListItemView>
    {
        private readonly Id<Issue> _issueId;

        public IssueOrderListItemViewByIssueId(Id<Issue> issueId)
        {
            _issueId = issueId;
        }

        public Expression<Func<IssueOrderListItemView, bool>> Expression => view =>
            view.IssueId == _issueId.Value;

        public Func<IssueOrderListItemView, bool> Filter => view => view.IssueId == _issueId.Value;
    }

    /// <summary>
    /// Selects every row of one list regardless of issue, as the reset handler needs.
    /// </summary>
    class IssueOrderListItemViewByListName : IViewSpecification<IssueOrderListItemView>
    {
        private readonly string _listName;

        public IssueOrderListItemViewByListName(string listName)
        {
            _listName = listName;
        }

        public Expression<Func<IssueOrderListItemView, bool>> Expression =>
            view => view.ListName == _listName;

        public Func<IssueOrderListItemView, bool> Filter => view => view.ListName == _listName;
    }
}
