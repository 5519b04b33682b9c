/*
 * Builds an incremental sync response for the current user from a sync token and a device id. It
 * asks the state-changes store which read-model views changed since that token and sorts each
 * change into per-kind id sets or flags. It then fills one shared StateModel.State by running one
 * populate method per kind at the same time. Each populate method queries IReadModel, or a
 * materialized-views read context it creates for itself, and writes its own properties on
 * model.Data. Most of them report as deleted any requested id that the query did not return.
 * Several populate methods first widen their input with related ids, such as issues from deleted
 * sections or workgroups from changed members.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Collections;
using TaskManager.Common.ReadModel;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Infrastructure.Synchronization.StateChanges.Model;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Contexts;
using TaskManager.ReadModel.Inbox;
using TaskManager.ReadModel.Inbox.Dto;
using TaskManager.ReadModel.Inbox.Queries;
using TaskManager.ReadModel.IssuesManagementModes;
using TaskManager.ReadModel.IssuesManagementModes.Dto;
using TaskManager.ReadModel.IssueSummaries;
using TaskManager.ReadModel.Issues;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Queries;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.PersistentNotifications;
using TaskManager.ReadModel.Projects;
using TaskManager.ReadModel.Projects.Models;
using TaskManager.ReadModel.Projects.Views;
using TaskManager.ReadModel.WorkgroupContexts;
using TaskManager.ReadModel.Workgroups;
using TaskManager.ReadModel.Workgroups.Views;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueSummaries.Views;
using TaskManager.ReadModel.Users.Views;
using TaskManager.ReadModel.Contexts.Views;
using TaskManager.ReadModel.WorkgroupContexts.Views;
using TaskManager.ReadModel.WorkgroupsOrders.Views;
using TaskManager.ReadModel.IssuesManagementModes.Views;
using TaskManager.ReadModel.PersistentNotifications.Views;

namespace TaskManager.Infrastructure.Synchronization.StateChanges;

using ReadModel = TaskManager.ReadModel;

public partial class StateSyncService
{
    private static readonly Regex WorkgroupListNameRegex = new Regex(@"s:[\w:]+@w:[0-9:]+");
    
    /// <summary>
    /// Source of change ids and of the changed-view records since a token. Nothing here writes to
    /// it.
    /// </summary>
    private readonly IStateChangesDataStore _stateChangesStore;
    /// <summary>
    /// Query entry point used by most populate methods. Several of them may call it at the same
    /// time during one sync.
    /// </summary>
    private readonly IReadModel _readModel;
    /// <summary>
    /// Every query is scoped to this profile's UserId. The code reads it with null-forgiving
    /// operators throughout, so a profile without a user id is not handled here.
    /// </summary>
    private readonly UserProfile _userProfile;
    /// <summary>
    /// Populate methods that read views directly each create and dispose their own context from
    /// this factory. This keeps the concurrently running tasks from sharing one context instance.
    /// </summary>
    private readonly ICreateMaterializedViewsReadContext _materializedViewsReadContextFactory;
    private readonly ILogger _logger;

    public StateSyncService(
        IStateChangesDataStore stateChangesStore,
        IReadModel readModel,
        UserProfile userProfile,
        ICreateMaterializedViewsReadContext materializedViewsReadContextFactory,
        ILoggerFactory loggerFactory
    )
    {
        _stateChangesStore = stateChangesStore;
        _readModel = readModel;
        _userProfile = userProfile;
        _materializedViewsReadContextFactory = materializedViewsReadContextFactory;
        // The category name is fixed, not derived from the type, so log filters must use
        // "StateSync.Service".
        _logger = loggerFactory.CreateLogger("StateSync.Service");
    }

    /// <summary>
    /// Public entry point. The activity scope is declared with using inside an async method, so it
    /// covers the whole awaited PartialState call, including every populate task, and ends only
    /// when the model is ready.
    /// </summary>
    public async Task<StateModel> GetState(string? syncToken, string deviceId)
    {
        using var _ = ActivityScope.Start("StateSyncService.GetState");

        return await PartialState(syncToken, deviceId);
    }
    
    /// <summary>
    /// Either returns just a change id for a first sync, or the new change id plus the data for
    /// every view that changed since the token. The returned ChangeId is what the caller sends back
    /// as the next token.
    /// </summary>
    private async Task<StateModel> PartialState(string? syncToken, string deviceId)
    {
        // A missing token means there is no prior sync. Only the current change id is returned,
        // with no data, and the caller starts from that id.
        if (syncToken is null)
        {
            return new StateModel
            {
                ChangeId = await _stateChangesStore.GetCurrentChangeId(_userProfile.UserId!)
            };
        }

        // Logged only on the incremental path. A first sync with no token produces no log entry
        // here.
        Log.GettingPartialState(_logger, _userProfile.UserId!, deviceId);

        // The device id goes to the store together with the token, so which changes count as new
        // depends on both of them.
        var changedViews = await _stateChangesStore.GetChangedViewsSince(_userProfile.UserId, syncToken, deviceId);

        // If the store reports no LastChangeId, the incoming token is echoed back, so the client's
        // next request starts from the same point instead of receiving null.
        var model = new StateModel
        {
            ChangeId = changedViews.LastChangeId ?? syncToken
        };

        // Changes with a null view type match no case below. When every change has a null view
        // type, only the new token is returned and no data is loaded.
        if (!changedViews.ChangedViews.Any(x => x.ViewType is not null))
        {
            // On this path model.Data stays null, so callers must handle a model that has a
            // ChangeId and no Data.
            return model;
        }

        // Id sets grouped by the populate method that consumes them. Some of them, such as
        // changedIssueIds and changedWorkgroupsIds, are later extended by those methods with ids
        // they look up.
        var changedIssueIds = new HashSet<string>();
        var changedAssigneeInvitationsIds = new HashSet<string>();
        var changedCollaboratorsUsersIds = new HashSet<string>();
        var changedWorkgroupsIds = new HashSet<string>();
        var changedContextsIds = new HashSet<string>();
        var changedWorkgroupContextsIds = new HashSet<string>();
        var deletedSectionsViewsIds = new HashSet<string>();
        var changedProjectsIds = new HashSet<string>();
        var deletedIssuesIds = new HashSet<string>();
        var inboxItemsIds = new HashSet<string>();
        var inboxChangedForIssues = new HashSet<string>();
        var changedWorkgroupsSectionsForIssuesIds = new HashSet<string>();
        var issueSummariesIds = new HashSet<string>();
        var changedIssueListsIds = new HashSet<string>();
        var changedPersistentNotifications = new HashSet<string>();
        // These flags carry no ids. Each one triggers a reload of a whole per-user list or value,
        // such as a popularity ranking, the management mode or the watched-issues count.
        var hasChangedAssigneesPopularity = false;
        var hasChangedRequestersPopularity = false;
        var hasManagementModeChanges = false;
        var hasChangedWatchers = false;
        var hasChangedWorkgroupsPopularity = false;
        var hasChangedEntitlements = false;

        // Each change sorts its ids into per-kind sets. The sets remove duplicates, so an entity
        // that changed through several views is queried once.
        foreach (var change in changedViews.ChangedViews)
        {
            // The switch has no default case. A change with a view type not listed here adds
            // nothing, and it only moves the token forward through LastChangeId.
            switch (change.ViewType)
            {
                // A details change also refreshes the issue's section assignations when the change
                // names a workgroup. The workgroup id only gates this step, and the issue id is
                // what gets stored.
                case nameof(IssueDetailsView):
                {
                    changedIssueIds.Add(change.RelatedIssueId!);

                    if (change.RelatedWorkgroupId is not null)
                    {
                        changedWorkgroupsSectionsForIssuesIds.Add(change.RelatedIssueId!);
                    }

                    // A deleted issue is still left in changedIssueIds. Its id also feeds the
                    // project lookup, so the projects that contained it are refreshed.
                    if (change.ChangeType == ChangeType.Delete)
                    {
                        deletedIssuesIds.Add(change.RelatedIssueId!);
                    }

                    break;
                }
                // Handled like IssueDetailsView, except that deletes are not tracked, so no
                // project lookup follows.
                case nameof(IssueListsAssignationsView):
                {
                    changedIssueIds.Add(change.RelatedIssueId!);

                    if (change.RelatedWorkgroupId is not null)
                    {
                        changedWorkgroupsSectionsForIssuesIds.Add(change.RelatedIssueId!);
                    }

                    break;
                }
                // All of these views change only the issue's own data, so only the issue id is
                // collected.
                case nameof(IssuesLifecycleMonitorView)
                or nameof(IssueActivityStreamView)
                or nameof(IssueAttachmentView)
                or nameof(CommentMentionsView)
                or nameof(WorkgroupIssueView)
                or nameof(CommentReactionsView)
                or nameof(ContextIssuesView):
                {
                    changedIssueIds.Add(change.RelatedIssueId!);

                    break;
                }
                case nameof(IssueSummaryView):
                {
                    // For summaries the view id is the summary id. It is later compared with
                    // IssueSummary.SummaryId to find deleted summaries.
                    issueSummariesIds.Add(change.ViewId!);
                        
                    // A summary change that does not name an issue updates only the summary list.
                    if (change.RelatedIssueId is null)
                    {
                        break;
                    }
                        
                    changedIssueIds.Add(change.RelatedIssueId!);
                    break;
                }
                case nameof(IssueAssigneeInvitationsView):
                {
                    // Only the invitation's view id is kept here. PopulateIssuesData later turns
                    // it into issue ids by matching IssueDetailsView.AssigneeInvitationId.
                    changedAssigneeInvitationsIds.Add(change.ViewId!);

                    break;
                }
                case nameof(UsersAliasesView)
                or nameof(CollaboratorViewItem):
                {
                    // The same user-id set feeds both PopulateCollaboratorsData and the member
                    // lookup in PopulateWorkgroupsData.
                    changedCollaboratorsUsersIds.Add(change.RelatedUserId!);

                    break;
                }
                case nameof(CollaboratorPopularityRankView):
                {
                    // A popularity change reloads the full ranking rather than single entries, so
                    // a flag is enough.
                    hasChangedAssigneesPopularity = true;
                    
                    break;
                }
                case nameof(RequesterPopularityRankView):
                {
                    hasChangedRequestersPopularity = true;
                    
                    break;
                }
                case nameof(WorkgroupPopularityRankView):
                {
                    hasChangedWorkgroupsPopularity = true;
                    
                    break;
                }
                case nameof(ContextDetailsView):
                {
                    // For context details the view id is the context id that
                    // ContextsListByIdsQuery takes.
                    changedContextsIds.Add(change.ViewId!);

                    break;
                }
                case nameof(WorkgroupContextDetailsView):
                {
                    // For workgroup context details the view id is the id sent to
                    // WorkgroupContextsListByIdsQuery.
                    changedWorkgroupContextsIds.Add(change.ViewId!);

                    break;
                }
                case nameof(WorkgroupContextIssuesView):
                {
                    changedIssueIds.Add(change.RelatedIssueId!);
                    break;
                }
                case nameof(IssueOrderListItemView):
                {
                    // List names that match the workgroup pattern are handled as section ordering
                    // for the issue. Any other list name is reloaded as a reordered list under its
                    // own name.
                    if (WorkgroupListNameRegex.IsMatch(change.RelatedListName!))
                    {
                        changedWorkgroupsSectionsForIssuesIds.Add(change.RelatedIssueId!);
                    }
                    else
                    {
                        changedIssueListsIds.Add(change.RelatedListName!);
                    }
                    
                    break;
                }
                case nameof(WorkgroupPinView)
                or nameof(WorkgroupMemberView)
                or nameof(WorkgroupView):
                {
                    // Membership, pin and workgroup changes all cause a reload of the whole
                    // workgroup details item.
                    changedWorkgroupsIds.Add(change.RelatedWorkgroupId!);

                    break;
                }
                case nameof(WorkgroupSectionsView):
                {
                    changedWorkgroupsIds.Add(change.RelatedWorkgroupId!);

                    if (change.ChangeType == ChangeType.Delete)
                    {
                        // PopulateWorkgroupsData matches these view ids against WorkgroupId + ":"
                        // + SectionId. So a section "s2" of workgroup "w1" is expected to arrive
                        // here as "w1:s2".
                        deletedSectionsViewsIds.Add(change.ViewId!);
                    }

                    break;
                }
                case nameof(WorkgroupSectionIssueAssignationView):
                {
                    // Only the issue id is kept. The assignations are reloaded per issue, not per
                    // section.
                    changedWorkgroupsSectionsForIssuesIds.Add(change.RelatedIssueId!);

                    break;
                }
                case nameof(NewActivityBoxItemView):
                {
                    changedIssueIds.Add(change.RelatedIssueId!);
                    // The issue id goes into two sets. The second one is later turned into that
                    // issue's inbox item ids.
                    inboxChangedForIssues.Add(change.RelatedIssueId!);

                    break;
                }
                case nameof(InboxItemVNextView):
                {
                    // An inbox item change carries the item id itself. It can therefore be
                    // reported as deleted even when the issue lookup no longer finds it.
                    inboxItemsIds.Add(change.RelatedInboxItemId!);

                    break;
                }
                case nameof(IssuesManagementModeView):
                {
                    hasManagementModeChanges = true;
                    
                    break;
                }
                case nameof(ProjectVisibilityView):
                {
                    // A visibility change reloads the project but not its issues.
                    changedProjectsIds.Add(change.RelatedProjectId!);

                    break;
                }
                case nameof(ProjectDetailsView):
                {
                    // A project details change touches three outputs: the project, its issue and,
                    // when a workgroup is named, that issue's section assignations.
                    if (change.RelatedWorkgroupId is not null)
                    {
                        changedWorkgroupsSectionsForIssuesIds.Add(change.RelatedIssueId!);
                    }

                    changedProjectsIds.Add(change.RelatedProjectId!);
                    changedIssueIds.Add(change.RelatedIssueId!);

                    break;
                }
                // This view type is matched as a literal string, not with nameof like the other
                // cases.
                case "UserEntitlementsView":
                {
                    // This flag is copied into model.Data directly when Data is created. It has no
                    // populate method.
                    hasChangedEntitlements = true;

                    break;
                }
                case nameof(IssueWatchersView):
                {
                    changedIssueIds.Add(change.RelatedIssueId!);
                    // Besides reloading the issue, this refreshes the user's total watched-issues
                    // count.
                    hasChangedWatchers = true;

                    break;
                }
                case nameof(PersistentNotificationsView):
                {
                    // For notifications the view id is compared with
                    // PersistentNotification.NotificationId when finding deleted ones.
                    changedPersistentNotifications.Add(change.ViewId!);

                    break;
                }
            }
        }
        
        // Data has to be assigned before the populate tasks start, because they all write into
        // this same instance at the same time.
        model.Data = new StateModel.State
        {
            EntitlementsChanged = hasChangedEntitlements
        };
        
        // Trace level, logged only after at least one change with a view type has been found.
        Log.PopulatingStateData(_logger);

        // The populate tasks run together. Each one writes different properties of model.Data, and
        // the tasks that need a read context create their own. If any task throws, WhenAll throws
        // and no model is returned.
        await Task.WhenAll(
            PopulateIssuesData(model, changedIssueIds, changedAssigneeInvitationsIds.ToArray()),
            PopulateWorkgroupsData(model, changedWorkgroupsSectionsForIssuesIds, changedCollaboratorsUsersIds, deletedSectionsViewsIds, changedWorkgroupsIds),
            PopulateIssuesSummariesData(model, issueSummariesIds),
            PopulateCollaboratorsData(model, changedCollaboratorsUsersIds),
            PopulateContextsData(model, changedContextsIds),
            PopulateWorkgroupContextsData(model, changedWorkgroupContextsIds),
            PopulateProjectsData(model, changedProjectsIds, deletedIssuesIds),
            PopulateInboxData(model, inboxItemsIds, inboxChangedForIssues),
            PopulateManagementMode(hasManagementModeChanges, model),
            PopulateWatchersCount(hasChangedWatchers, model),
            PopulateMostPopularAssignees(hasChangedAssigneesPopularity, model),
            PopulateMostPopularRequesters(hasChangedRequestersPopularity, model),
            PopulateMostPopularWorkgroups(hasChangedWorkgroupsPopularity, model),
            PopulateReorderedIssuesList(changedIssueListsIds, model),
            PopulatePersistentNotifications(model, changedPersistentNotifications)
        );
        
        // Reached only if every populate task completed without throwing.
        Log.StateDataPopulated(_logger);

        // Properties of a kind with no changes may be empty arrays or left unset, depending on the
        // populate method.
        return model;
    }

    /// <summary>
    /// Returns a Task directly instead of being async, so the empty case completes synchronously
    /// without a thread-pool hop.
    /// </summary>
    private Task PopulateIssuesSummariesData(StateModel model, HashSet<string> changedIssueSummariesIds)
    {
        // With no changed summaries, both lists are set to empty and nothing is queried.
        if (!changedIssueSummariesIds.Any())
        {
            model.Data.IssuesSummaries = Array.Empty<ReadModel.IssueSummaries.IssueSummary>();
            model.Data.DeletedIssuesSummariesIds = Array.Empty<string>();

            return Task.CompletedTask;
        }

        // The query is synchronous, so it runs on the thread pool to let it overlap with the other
        // populate tasks.
        return Task.Run(() =>
        {
            // ToList forces the query to run inside Task.Run. Without it, the enumeration could be
            // deferred to whoever reads IssuesSummaries later.
            model.Data.IssuesSummaries = _readModel.Query(
                    new IssueSummariesQuery(changedIssueSummariesIds))
                .ToList();

            // Built after the load, so a summary id counts as deleted when it was requested and
            // not returned.
            HashSet<string> loadedSummariesIds = model.Data.IssuesSummaries.Select(x => x.SummaryId).ToHashSet();
            // An id that was requested but not loaded is reported as deleted. The same rule is
            // used for projects, contexts, workgroups, issues, inbox items and notifications
            // below.
            model.Data.DeletedIssuesSummariesIds = changedIssueSummariesIds.Where(x => !loadedSummariesIds.Contains(x)).ToList();
        });
    }

    /// <summary>
    /// Runs only when the popularity view changed, and otherwise leaves the property unset. The
    /// current user is left out of the list, which is ordered by each user's latest usage.
    /// </summary>
    private async Task PopulateMostPopularAssignees(bool hasChangedAssigneesPopularity, StateModel model)
    {
        if (hasChangedAssigneesPopularity)
        {
            using IMaterializedViewsReadContext context = _materializedViewsReadContextFactory.Create();

            StateModel.State modelData = model.Data;
            // Rows are grouped per user and ranked by their most recent usage. For example, user A
            // with dates 1 and 5 and user B with date 3 give the order A, B.
            modelData.MostPopularAssigneesUserIds = await context.View<CollaboratorPopularityRankView>()
                .Where(x => x.UserId != _userProfile.UserId!.Value)
                .GroupBy(x => x.UserId)
                .Select(x => new { UserId = x.Key, LastUsageDate = x.Max(v => v.LastUsageDate) })
                .OrderByDescending(x => x.LastUsageDate)
                .Select(x => x.UserId)
                .ToListAsync();
        }
    }
    
    /// <summary>
    /// Same query shape as PopulateMostPopularAssignees, but over RequesterPopularityRankView, and
    /// it also leaves the current user out. The property stays unset when the flag is false.
    /// </summary>
    private async Task PopulateMostPopularRequesters(bool hasChangedRequestersPopularity, StateModel model)
    {
        if (hasChangedRequestersPopularity)
        {
            using IMaterializedViewsReadContext context = _materializedViewsReadContextFactory.Create();

            StateModel.State modelData = model.Data;
            modelData.MostPopularRequestersUserIds = await context.View<RequesterPopularityRankView>()
                .Where(x => x.UserId != _userProfile.UserId!.Value)
                .GroupBy(x => x.UserId)
                .Select(x => new { UserId = x.Key, LastUsageDate = x.Max(v => v.LastUsageDate) })
                .OrderByDescending(x => x.LastUsageDate)
                .Select(x => x.UserId)
                .ToListAsync();
        }
    }
    
    /// <summary>
    /// Like the user rankings, this one groups by id and is ordered by each workgroup's latest
    /// usage.
    /// </summary>
    private async Task PopulateMostPopularWorkgroups(bool hasChangedWorkgroupsPopularity, StateModel model)
    {
        if (hasChangedWorkgroupsPopularity)
        {
            using IMaterializedViewsReadContext context = _materializedViewsReadContextFactory.Create();

            StateModel.State modelData = model.Data;
            // Unlike the user rankings, there is no filter on the current user, because this view
            // is keyed by workgroup.
            modelData.MostPopularWorkgroupsIds = await context.View<WorkgroupPopularityRankView>()
                .GroupBy(x => x.WorkgroupId)
                .Select(x => new { WorkgroupId = x.Key, LastUsageDate = x.Max(v => v.LastUsageDate) })
                .OrderByDescending(x => x.LastUsageDate)
                .Select(x => x.WorkgroupId)
                .ToListAsync();
        }
    }

    /// <summary>
    /// Sets WatchedIssuesCount only when a watchers view changed. Otherwise the property is left
    /// unassigned rather than set to zero.
    /// </summary>
    private async Task PopulateWatchersCount(bool hasChangedWatchers, StateModel model)
    {
        if (hasChangedWatchers)
        {
            StateModel.State modelData = model.Data;

            modelData.WatchedIssuesCount =
                await _readModel.Query(new WatchedIssuesCountQuery(_userProfile.UserId!.Value));
        }
    }

    /// <summary>
    /// Reloads the user's management mode only when its view changed. Otherwise
    /// IssuesManagementMode is left unassigned.
    /// </summary>
    private async Task PopulateManagementMode(bool hasManagementModeChanges, StateModel model)
    {
        if (hasManagementModeChanges)
        {
            StateModel.State modelData = model.Data;

            IssuesManagementModeDto modeDto =
                await _readModel.Query(new IssuesManagementModeQuery(_userProfile.UserId!.Value));
            
            modelData.IssuesManagementMode = modeDto;
        }
    }

    /// <summary>
    /// An inbox change for an issue is mapped to that issue's inbox items, so removals can be
    /// detected item by item.
    /// </summary>
    private async Task PopulateInboxData(StateModel model, HashSet<string> inboxItemsIds, HashSet<string> inboxChangedForIssues)
    {
        // This early exit leaves both inbox properties unassigned. The empty-array branch below is
        // reached only when there was input but it resolved to no item ids.
        if (!inboxItemsIds.Any() && !inboxChangedForIssues.Any())
        {
            return;
        }
        
        using IMaterializedViewsReadContext context = _materializedViewsReadContextFactory.Create();

        // Copied so the caller's set is not changed by the issue-based lookup.
        HashSet<string> changedInboxItemsIds = new HashSet<string>(inboxItemsIds);

        if (inboxChangedForIssues.Any())
        {
            string[] issuesIds = inboxChangedForIssues.ToArray();

            // Only items that still exist are found for these issues. An item already removed for
            // an issue is reported as deleted only if its own id arrived through inboxItemsIds.
            var inboxItemsForIssuesIds = (await context.View<InboxItemVNextView>()
                .Where(x => issuesIds.Contains(x.IssueId))
                .Select(x => x.InboxItemId)
                .ToListAsync())!;

            // Joined with the direct item ids. The set drops an item found both ways.
            changedInboxItemsIds.AddMany(inboxItemsForIssuesIds);
        }

        if (!changedInboxItemsIds.Any())
        {
            model.Data.InboxItems = Array.Empty<InboxItem>();
            model.Data.DeletedInboxItemsIds = Array.Empty<string>();
            return;
        }

        StateModel.State modelData = model.Data;

        // The full inbox for the user is loaded, not only the changed items. An item counts as
        // deleted only if it was changed and is now missing.
        IReadOnlyCollection<InboxItem> inboxItems = await _readModel.Query(new InboxQuery(_userProfile.UserId!));
        
        modelData.InboxItems = inboxItems.ToList();

        // Deleted inbox ids are computed against the full inbox, which is a superset of the
        // changed ids that are still present.
        HashSet<string> loadedInboxItemsIds = model.Data.InboxItems.Select(x => x.Id).ToHashSet()!;
        model.Data.DeletedInboxItemsIds = changedInboxItemsIds.Where(x => !loadedInboxItemsIds.Contains(x)).ToList();
    }

    /// <summary>
    /// Reloads the full order of every changed list that is not a workgroup-section list, keyed by
    /// list name.
    /// </summary>
    private async Task PopulateReorderedIssuesList(HashSet<string> reorderedLists, StateModel model)
    {
        // When no list was reordered, an empty list is sent rather than leaving the value unset.
        if (!reorderedLists.Any())
        {
            model.Data.ReorderedLists = Array.Empty<StateModel.IssuesListOrderedItems>();
            return;
        }
        
        StateModel.State modelData = model.Data;
        
        // The result is treated as key/value pairs, with the list name as the key and that list's
        // issues as the value.
        var reorderedIssuesLists = await _readModel.Query(new IssuesOrderByListQuery(reorderedLists.ToArray()));

        // Each pair becomes one IssuesListOrderedItems. A requested list name that is missing from
        // the result is neither sent nor reported as deleted.
        modelData.ReorderedLists = reorderedIssuesLists.Select(x => new StateModel.IssuesListOrderedItems
        {
            ListName = x.Key,
            Issues = x.Value
        }).ToList();
    }

    /// <summary>
    /// Runs even with no changed projects, because deleted issues can point at projects that need
    /// to be refreshed.
    /// </summary>
    private async Task PopulateProjectsData(StateModel model, HashSet<string> projectsIds, HashSet<string> deletedIssuesIds)
    {
        // Copied so the caller's project set is not changed by the deleted-issue lookup.
        HashSet<string> changedProjectsIds = new HashSet<string>(projectsIds);

        if (deletedIssuesIds.Any())
        {
            string[] issuesIds = deletedIssuesIds.ToArray();

            using IMaterializedViewsReadContext context = _materializedViewsReadContextFactory.Create();

            // Finds projects whose ProjectDetailsView rows still reference the deleted issues, so
            // those projects are refreshed without their deleted issue.
            var projectViewIssuesIds = (await context.View<ProjectDetailsView>()
                .Where(x => issuesIds.Contains(x.IssueId))
                .Select(x => x.ProjectId)
                .ToListAsync())!;

            changedProjectsIds.AddMany<string>(projectViewIssuesIds);
        }

        // Both lists become empty only when there were neither changed projects nor projects found
        // through deleted issues.
        if (!changedProjectsIds.Any())
        {
            model.Data.Projects = Array.Empty<ProjectDetails>();
            model.Data.DeletedProjectsIds = Array.Empty<string>();
            return;
        }

        StateModel.State modelData = model.Data;

        // The query is scoped to the current user. A project the user can no longer see is not
        // returned, so it ends up in DeletedProjectsIds.
        IReadOnlyCollection<ProjectDetails> projects = await _readModel.Query(
            new ProjectsQuery(_userProfile.UserId!, changedProjectsIds.ToArray(), null));
        
        modelData.Projects = projects;
        
        HashSet<string> loadedProjectsIds = model.Data.Projects.Select(x => x.Id).ToHashSet()!;
        model.Data.DeletedProjectsIds = changedProjectsIds.Where(x => !loadedProjectsIds.Contains(x)).ToList();
    }

    /// <summary>
    /// DeletedContextsIds is left unset when nothing changed, unlike the other deleted lists.
    /// </summary>
    private async Task PopulateContextsData(StateModel model, HashSet<string> changedContextsIds)
    {
        if (!changedContextsIds.Any())
        {
            model.Data.Contexts = Array.Empty<ContextListItem>();
            return;
        }

        StateModel.State modelData = model.Data;
        
        // Unlike projects, this query takes no user id, only the context ids.
        modelData.Contexts = await _readModel.Query(new ContextsListByIdsQuery(changedContextsIds.ToArray()));
        
        HashSet<string> loadedContextsIds = model.Data.Contexts.Select(x => x.Id).ToHashSet()!;
        model.Data.DeletedContextsIds = changedContextsIds.Where(x => !loadedContextsIds.Contains(x)).ToList();
    }

    /// <summary>
    /// Same pattern as PopulateContextsData. DeletedWorkgroupContextsIds is also left unset when
    /// nothing changed.
    /// </summary>
    private async Task PopulateWorkgroupContextsData(StateModel model,
        HashSet<string> changedWorkgroupContextsIds)
    {
        if (!changedWorkgroupContextsIds.Any())
        {
            model.Data.WorkgroupContexts = Array.Empty<ReadModel.WorkgroupContexts.WorkgroupContextListItem>();
            return;
        }

        StateModel.State modelData = model.Data;

        modelData.WorkgroupContexts =
            await _readModel.Query(new WorkgroupContextsListByIdsQuery(changedWorkgroupContextsIds.ToArray()));
        
        // An id that was requested but not returned is reported as a deleted workgroup context.
        HashSet<string> loadedContextsIds = model.Data.WorkgroupContexts.Select(x => x.Id).ToHashSet()!;
        model.Data.DeletedWorkgroupContextsIds =
            changedWorkgroupContextsIds.Where(x => !loadedContextsIds.Contains(x)).ToList();
    }

    /// <summary>
    /// Collaborators have no deleted list. Only the rows that were found are sent.
    /// </summary>
    private async Task PopulateCollaboratorsData(StateModel model,
        HashSet<string> changedCollaboratorsIds)
    {
        if (!changedCollaboratorsIds.Any())
        {
            model.Data.Collaborators = Array.Empty<CollaboratorData>();
            return;
        }

        StateModel.State modelData = model.Data;

        // Requested users that are not returned are silently left out.
        modelData.Collaborators =
            await _readModel.Query(new CollaboratorsDataByUserIdsQuery(changedCollaboratorsIds.ToArray()));
    }

    /// <summary>
    /// Runs in three steps: it widens the issue set through deleted sections and loads section
    /// assignations, then widens the workgroup set through changed members, and finally loads
    /// workgroup details and derives deleted workgroups.
    /// </summary>
    private async Task PopulateWorkgroupsData(StateModel model, IEnumerable<string> issuesWithChangedWorkgroupSection,
        IEnumerable<string> changedCollaboratorsUsersIds, IEnumerable<string>? deletedSectionsViewsIds, HashSet<string> changedWorkgroupsIds)
    {
        // Copied so the caller's section-issue set is not changed when issues from deleted
        // sections are added.
        HashSet<string> changedWorkgroupSectionsForIssuesIds = new HashSet<string>(issuesWithChangedWorkgroupSection);

        // The parameter is nullable, so a null check guards it. The only caller shown always
        // passes a set.
        if (deletedSectionsViewsIds?.Any() == true)
        {
            string[] viewIds = deletedSectionsViewsIds.ToArray();

            using IMaterializedViewsReadContext context = _materializedViewsReadContextFactory.Create();

            // Builds the composite key in the query so it can be compared with the deleted view
            // ids. Rows for workgroup "w1" and section "s2" match "w1:s2".
            List<string> deletedSectionsIssueAssignationsIssueIds = await context
                .View<WorkgroupSectionIssueAssignationView>()
                .Where(x => viewIds.Contains(x.WorkgroupId + ":" + x.SectionId))
                .Select(x => x.IssueId)
                .ToListAsync();

            // Issues that were assigned to a deleted section are added to the changed set, so
            // their section assignations are reloaded even though no change named those issues.
            changedWorkgroupSectionsForIssuesIds.AddMany(deletedSectionsIssueAssignationsIssueIds);
        }

        // The assignations stay unset when no issue had a section change.
        if (changedWorkgroupSectionsForIssuesIds.Any())
        {
            StateModel.State sectionsModelData = model.Data;

            // Issues whose assignation no longer exists may simply be absent from the result. No
            // deleted-assignation list is produced.
            sectionsModelData.WorkgroupIssueSectionAssignations = await _readModel.Query(
                new WorkgroupSectionIssueAssignationQuery(changedWorkgroupSectionsForIssuesIds));
        }

        // Changed collaborators widen the workgroup set through their memberships, so member
        // details shown in workgroups stay current.
        if (changedCollaboratorsUsersIds.Any())
        {
            string[] userIds = changedCollaboratorsUsersIds.ToArray();

            using IMaterializedViewsReadContext context = _materializedViewsReadContextFactory.Create();

            // Each membership row yields its workgroup id, and duplicates are removed when they
            // are added to the set.
            List<string> changedMembersWorkgroupsIds = await context
                .View<WorkgroupMemberView>()
                .Where(x => userIds.Contains(x.MemberUserId))
                .Select(x => x.WorkgroupId)
                .ToListAsync();

            // Mutates the caller's set. A workgroup is reloaded when any of its members changed as
            // a collaborator, not only when the workgroup's own views changed.
            changedWorkgroupsIds.AddMany(changedMembersWorkgroupsIds);
        }

        if (!changedWorkgroupsIds.Any())
        {
            model.Data.Workgroups = Array.Empty<ReadModel.Workgroups.Dto.WorkgroupDetailsItem>();
            model.Data.DeletedWorkgroupsIds = Array.Empty<string>();
            return;
        }

        StateModel.State modelData = model.Data;

        // A workgroup missing from the result, whether found directly or through a member, ends up
        // in DeletedWorkgroupsIds.
        modelData.Workgroups =
            await _readModel.Query(new WorkgroupsDetailsQuery(changedWorkgroupsIds.ToArray()));

        HashSet<string> loadedWorkgroupsIds = modelData.Workgroups.Select(x => x.Id).ToHashSet()!;
        modelData.DeletedWorkgroupsIds = changedWorkgroupsIds.Where(x => !loadedWorkgroupsIds.Contains(x)).ToList();
    }

    /// <summary>
    /// Resolves invitation ids to issue ids, removes the null entry, then loads the issues and
    /// derives deleted issue ids from the ones not returned.
    /// </summary>
    private async Task PopulateIssuesData(StateModel model, HashSet<string> changedIssuesIds,
        string[] changedAssigneeInvitationsIds)
    {
        // Created up front but used only for the invitation lookup. It is disposed when the method
        // returns.
        using var context = _materializedViewsReadContextFactory.Create();

        if (changedAssigneeInvitationsIds.Any())
        {
            // Issues are found by their current AssigneeInvitationId. An invitation that is no
            // longer linked to any issue adds nothing.
            var issuesIds = await context.View<IssueDetailsView>()
                .Where(x => changedAssigneeInvitationsIds.Contains(x.AssigneeInvitationId)).Select(x => x.Id)
                .ToListAsync();

            // Mutates the caller's set. Issues whose assignee invitation changed count as changed
            // issues, because the invitation change carries only the view id.
            changedIssuesIds.AddMany<string>(issuesIds!);
        }
        
        // Some change cases add RelatedIssueId with a null-forgiving operator, so a null entry may
        // be in the set. It is dropped here so it is neither queried nor reported as deleted.
        changedIssuesIds.Remove(null!);
        if (!changedIssuesIds.Any())
        { 
            model.Data.Issues = Array.Empty<IssueDataWithListsAssignations>();
            model.Data.DeletedIssuesIds = Array.Empty<string>();
            return;
        }

        StateModel.State modelData = model.Data;
        // The query is scoped to the current user, so an issue that is not returned for this user
        // is reported as deleted.
        modelData.Issues = await _readModel.Query(
            new IssuesDataQuery(_userProfile.UserId!, changedIssuesIds.ToArray()));

        // The id is read from the nested Data of each result, not from the wrapper itself.
        HashSet<string> loadedIssuesIds = modelData.Issues.Select(x => x.Data.Id).ToHashSet()!;
        modelData.DeletedIssuesIds = changedIssuesIds.Where(x => !loadedIssuesIds.Contains(x)).ToList();
    }

    /// <summary>
    /// Loads only the changed notifications and reports as deleted the requested ids that are not
    /// returned.
    /// </summary>
    private async Task PopulatePersistentNotifications(StateModel model, HashSet<string> changedPersistentNotifications)
    {
        if (!changedPersistentNotifications.Any())
        {
            model.Data.PersistentNotifications = Array.Empty<PersistentNotification>();
            model.Data.DeletedPersistentNotificationsIds = Array.Empty<string>();
            return;
        }

        StateModel.State modelData = model.Data;

        IEnumerable<PersistentNotification> notifications =
            await _readModel.Query(new PersistentNotificationsQuery(changedPersistentNotifications.ToArray()));
        
        // Materialized with ToList so the id set below is built from the same loaded items.
        modelData.PersistentNotifications = notifications.ToList();
        
        HashSet<string> loadedNotificationsIds = model.Data.PersistentNotifications.Select(x => x.NotificationId).ToHashSet()!;
        model.Data.DeletedPersistentNotificationsIds = changedPersistentNotifications.Where(x => !loadedNotificationsIds.Contains(x)).ToList();
    }

    private static partial class Log
    {
        /// <summary>
        /// The LoggerMessage attributes supply the bodies of these partial methods. Each checks the
        /// log level before formatting, so the user and device ids are not formatted when Debug is
        /// off.
        /// </summary>
        [LoggerMessage(EventId = 00, Level = LogLevel.Debug, Message = "Getting partial state for user {userId} and device {deviceId}")]
        public static partial void GettingPartialState(ILogger logger, string userId, string deviceId);

        /// <summary>
        /// Trace level, so these two messages show up only with very verbose logging for the
        /// "StateSync.Service" category.
        /// </summary>
        [LoggerMessage(EventId = 01, Level = LogLevel.Trace, Message = "Populating state data")]
        public static partial void PopulatingStateData(ILogger logger);
            
        [LoggerMessage(EventId = 02, Level = LogLevel.Trace, Message = "State data populated")]
        public static partial void StateDataPopulated(ILogger logger);
    }
}
