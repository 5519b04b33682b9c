/*
 * Tracks which issues are attached to which workgroup contexts, as WorkgroupContextIssuesView rows
 * with one row per context and issue pair. An attach event initializes the row with both ids. A
 * detach event removes the row found by the same composite key from
 * WorkgroupContextIssuesViews.By.ViewId.
 */
using TaskManager.Application;
using TaskManager.Domain.WorkgroupContexts.Events;
using TaskManager.Infrastructure.DomainEventsObservers.Specifications;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.WorkgroupContexts.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class WorkgroupContextIssuesObserver : UserDomainEventsObserver<WorkgroupContextIssuesObserver>
{
    private readonly MaterializedViewProjectionWriter<WorkgroupContextIssuesView> _contextIssuesWriter;

    public WorkgroupContextIssuesObserver(UserProfile userProfile,
        MaterializedViewProjectionWriter<WorkgroupContextIssuesView> contextIssuesWriter)
        : base(userProfile)
    {
        _contextIssuesWriter = contextIssuesWriter;
    }

    public void When(IssueAttachedToWorkgroupContextV1 issueAttached)
    {
        // The key combines context and issue, so attaching the same issue to another context gives
        // a separate row.
        _contextIssuesWriter.Initialize(
            WorkgroupContextIssuesViews.By.ViewId(issueAttached.ContextId, issueAttached.IssueId),
            (view, e) =>
            {
                view.WorkgroupContextId = e.ContextId.Value;
                view.IssueId = e.IssueId.Value;
            }, issueAttached);
    }

    public void When(IssueDetachedFromWorkgroupContextV1 issueDetached)
    {
        // Detach builds the key from the same two ids as attach, so it targets the row that attach
        // created.
        _contextIssuesWriter.Remove(WorkgroupContextIssuesViews.By.ViewId(issueDetached.ContextId, issueDetached.IssueId),
            issueDetached);
    }
}
