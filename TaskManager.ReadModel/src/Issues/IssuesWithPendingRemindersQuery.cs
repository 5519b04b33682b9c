/*
 * Runs a raw SQL query through Dapper to find issues with pending reminders, using SQL text and a
 * current time supplied by injected collaborators.
 */
namespace TaskManager.ReadModel.Issues;

using TaskManager.Common.DataAccess;
using TaskManager.Common.ReadModel;
using Dapper;
using Models;
using Reminders;

public class IssuesWithPendingRemindersQuery : IQuery<IReadOnlyCollection<IssueWithPendingReminders>>
{
    /// <summary>
    /// Dependencies arrive as Execute arguments rather than through the constructor, so one
    /// instance holds no state.
    /// </summary>
    public IReadOnlyCollection<IssueWithPendingReminders> Execute(IBuildIssuesWithPendingRemindersQueryText queryBuilder,
        IProvidePendingRemindersQueryCurrentTime currentTimeProvider, IDbConnectionFactory dbConnectionFactory)
    {
        // The connection is disposed when Execute returns, after ToList has read every row.
        using var dbConnection = dbConnectionFactory.Create();

        var queryText = queryBuilder.GetQueryText();

        // The SQL from the builder must use a parameter named now.
        var queryParameters = new
        {
            now = currentTimeProvider.GetCurrentTime()
        };

        var result = dbConnection.Query<IssueWithPendingReminders>(queryText, queryParameters);

        return result.ToList();
    }
}
