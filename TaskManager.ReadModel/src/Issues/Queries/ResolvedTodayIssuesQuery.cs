/*
 * Returns the issues resolved within the user's current day that sit in the resolved, delayed or
 * delegated lists. Each issue is combined with its comment reactions, comment mentions and
 * watchers into an OrderedIssueListItem. The day range is computed first, in UTC and based on the
 * user's local time. That range filters IssueDetailsView, the result is restricted to the three
 * lists, and the related data is joined. The side lookups keyed by issue id are read during
 * mapping. Nothing is sorted or paged here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.Date;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Mappers;
using TaskManager.ReadModel.Issues.Queryable;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.IssueComments.Queryable;
using TaskManager.ReadModel.IssueComments.Views;
using TaskManager.ReadModel.IssueWatchers.Queryable;

namespace TaskManager.ReadModel.Issues.Queries
{
    public class ResolvedTodayIssuesQuery: IAsyncQuery<IReadOnlyCollection<OrderedIssueListItem>>
    {
        private readonly string _userId;
        /// <summary>
        /// Lowercased names of the three lists an issue can be in to count as resolved today.
        /// </summary>
        private static readonly string[] ResolvedListsNames = [
            "Resolved".ToLowerInvariant(),
            "Delayed".ToLowerInvariant(),
            "Delegated".ToLowerInvariant()
        ];

        public ResolvedTodayIssuesQuery( string userId )
        {
            _userId = userId;
        }

        public async Task<IReadOnlyCollection<OrderedIssueListItem>> ExecuteAsync( IMaterializedViewsReadContext readContext,
            ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator, ICreateTodayUtcDatesRange todayUtcDatesRangeFactory,
            IHandleUserLocalTime userTimeService )
        {
            DatesRange todayRange;
            // The Suppress scope runs the range computation outside any ambient transaction. With
            // async flow enabled, the suppression follows the code across awaits.
            using(new TransactionScope( TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled ))
            {
                todayRange = todayUtcDatesRangeFactory.Create( userTimeService );
            }

            // Only issues whose resolution falls within todayRange pass this filter, before the
            // list restriction is applied.
            var issuesView = Queryable.Queryable.IssuesResolvedToday( readContext.View<IssueDetailsView>(), todayRange );
            var listsAssignationsView = readContext.View<IssueListsAssignationsView>();
            var issuesFromSelectedLists = Queryable.Queryable.IssuesFromSelectedLists( issuesView, listsAssignationsView, ResolvedListsNames );
            var issuesResolvedTodayQuery = Queryable.Queryable.IssuesRelatedData( readContext, issuesFromSelectedLists );

            var commentReactionsByIssues
                = await IssueComments.Queryable.Queryable.IssuesCommentsReactions( issuesFromSelectedLists, readContext.View<CommentReactionsView>() )
                    .ToLookupByIssueIdAsync();

            var commentMentionsByIssues
                = await IssueComments.Queryable.Queryable.IssuesCommentsMentions( issuesFromSelectedLists, readContext.View<CommentMentionsView>() )
                    .ToLookupByIssueIdAsync();

            var watchersByIssues =
                await IssueWatchers.Queryable.Queryable.IssuesWatchers( issuesFromSelectedLists, readContext.View<IssueWatchersView>() )
                    .ToLookupByIssueIdAsync();

            // This loads every matching issue; the number of rows returned is not capped.
            var sorteable = await issuesResolvedTodayQuery.ToListAsync();
            // Because AsOrdered is not used, PLINQ may return the items in a different order than
            // they were loaded. Each item still carries its SortOrder, AttachedToListAt and
            // ReceivedAt values.
            var resolvedTodayIssues = sorteable
                .AsParallel()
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

            return resolvedTodayIssues;
        }
    }
}
