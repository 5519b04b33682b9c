/*
 * Returns the issues that sit in the list named "resolved", optionally narrowed to one assignee
 * and/or one requester, sorted and by default paged. Each issue is combined with its comment
 * reactions, comment mentions and watchers into an OrderedIssueListItem. The issue query is
 * filtered, restricted to the list, joined to related data, sorted and then paged. The three side
 * lookups are loaded separately, keyed by issue id, and read while mapping each loaded issue.
 * Those lookups are built from the filtered but unpaged issue set, so they cover every matching
 * issue, not only the current page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Mappers;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Queryable.Data;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;
using TaskManager.ReadModel.IssueWatchers.Queryable.Data;

namespace TaskManager.ReadModel.Issues.Queries
{
    public class ResolvedIssuesQuery: IAsyncQuery<IReadOnlyCollection<OrderedIssueListItem>>
    {
        /// <summary>
        /// Used as the default for take, so a caller who leaves take unset gets pages of 100
        /// issues.
        /// </summary>
        public const int DefaultPageSize = 100;
        private readonly string _userId;
        private readonly bool _usePaging;
        private readonly int _skip;
        private readonly int _take;
        private readonly string _assigneeId;
        private readonly string _requesterId;

        /// <summary>
        /// skip and take only matter when usePaging is true; a null assignedTo or requestedBy means
        /// that filter is not applied.
        /// </summary>
        public ResolvedIssuesQuery( string userId, bool usePaging = true, int skip = 0, int take = DefaultPageSize,
            string assignedTo = null, string requestedBy = null )
        {
            _userId = userId;
            _usePaging = usePaging;
            _skip = skip;
            _take = take;
            _assigneeId = assignedTo;
            _requesterId = requestedBy;
        }

        public async Task<IReadOnlyCollection<OrderedIssueListItem>> ExecuteAsync( IMaterializedViewsReadContext readContext,
            ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator )
        {
            var issuesView = readContext.View<IssueDetailsView>();
            var listsAssignationsView = readContext.View<IssueListsAssignationsView>();

            // Both filters can apply at once, and their effect combines: only issues matching the
            // assignee and the requester remain.
            if(_assigneeId != null)
            {
                issuesView = Queryable.Queryable.IssuesWithSelectedAssignee( issuesView, _assigneeId );
            }

            if(_requesterId != null)
            {
                issuesView = Queryable.Queryable.IssuesWithSelectedRequester( issuesView, _requesterId );
            }

            var issuesFromSelectedLists = Queryable.Queryable.IssuesFromSelectedLists( issuesView, listsAssignationsView, ResolvedListName );
            // AsSplitQuery makes EF Core load the related data through several SQL queries instead
            // of one large joined query; sorting happens before paging so that Skip and Take act
            // on a fixed order.
            var resolvedIssuesQuery = SortIssues( Queryable.Queryable.IssuesRelatedData( readContext, issuesFromSelectedLists.AsSplitQuery() ) );

            if(_usePaging)
            {
                // For example, skip 100 and take 100 returns items 101 to 200 of the sorted
                // sequence.
                resolvedIssuesQuery = resolvedIssuesQuery
                    .Skip( _skip )
                    .Take( _take );
            }

            var commentReactionsByIssues
                = await IssueComments.Queryable.Queryable.IssuesCommentsReactions( issuesFromSelectedLists, readContext.View<CommentReactionsView>() )
                    .ToLookupByIssueIdAsync();

            var commentMentionsByIssues
                = await IssueComments.Queryable.Queryable.IssuesCommentsMentions( issuesFromSelectedLists, readContext.View<CommentMentionsView>() )
                    .ToLookupByIssueIdAsync();

            var watchersByIssues =
                await IssueWatchers.Queryable.Queryable.IssuesWatchers( issuesFromSelectedLists, readContext.View<IssueWatchersView>() )
                    .ToLookupByIssueIdAsync();

            // AsOrdered keeps the database sort order through the parallel mapping; without it,
            // PLINQ could return the items in any order.
            var issuesData = ( await resolvedIssuesQuery.ToListAsync() )
                .AsParallel()
                .AsOrdered()
                .Select( issueRelatedData =>
                    new OrderedIssueListItem( _userId
                        .BuildIssueData( attachmentThumbnailsUrlGenerator, issueRelatedData,
                            commentReactionsByIssues[issueRelatedData.Issue.Id],
                            commentMentionsByIssues[issueRelatedData.Issue.Id],
                            watchersByIssues[issueRelatedData.Issue.Id] ),
                        issueRelatedData.SortOrder,
                        issueRelatedData.AttachedToListAt,
                        issueRelatedData.ReceivedAt ) )
                .ToList();

            return issuesData;
        }

        private static IQueryable<IssueRelatedData> SortIssues( IQueryable<IssueRelatedData> issues )
        {
            // Issues are sorted by ascending SortOrder, then by newest attachment to the list, and
            // finally by descending issue id, which breaks ties so pages do not overlap or skip
            // rows.
            return issues
                .OrderBy( x => x.SortOrder )
                .ThenByDescending( x => x.AttachedToListAt )
                .ThenByDescending( x => x.Issue.Id );
        }

        /// <summary>
        /// The list name is stored in lowercase and handed to IssuesFromSelectedLists in that form.
        /// </summary>
        private static readonly string[] ResolvedListName = [ "Resolved".ToLowerInvariant() ];
    }
}
