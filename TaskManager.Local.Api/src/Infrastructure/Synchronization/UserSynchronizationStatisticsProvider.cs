/*
 * Reads and writes the LastMergeDate of the current user's row in the profiles table, keyed by the
 * UserId of the injected profile. Each call opens its own connection from the factory and disposes
 * it when the method returns.
 */
using System;
using Dapper;
using TaskManager.Application;
using TaskManager.Infrastructure.Synchronization;

namespace TaskManager.Local.Api.Infrastructure.Synchronization;

public class UserSynchronizationStatisticsProvider : IUserSynchronizationStatisticsProvider
{
    private readonly UserProfile _profile;
    private readonly ICreateProfilesDbConnection _dbConnectionFactory;

    public UserSynchronizationStatisticsProvider(
        UserProfile profile,
        ICreateProfilesDbConnection dbConnectionFactory)
    {
        _profile = profile;
        _dbConnectionFactory = dbConnectionFactory;
    }

    /// <summary>
    /// Returns null when no profile row matches the current user.
    /// </summary>
    public UserSynchronizationStatistics GetSynchronizationStatistics()
    {
        using var db = _dbConnectionFactory.Create();
        // Dapper maps the LastMergeDate column onto UserSynchronizationStatistics by name, and if
        // several rows match, only the first is returned.
        var dbResult = db.QueryFirstOrDefault<UserSynchronizationStatistics>(
            "select LastMergeDate from profiles where UserId = @userId",
            new { userId = _profile.UserId.Value });

        return dbResult;
    }

    /// <summary>
    /// Updates zero rows, without error, when the user has no profile row.
    /// </summary>
    public void UpdateMergeDate(DateTime mergeDate)
    {
        using var db = _dbConnectionFactory.Create();
        const string q = "update profiles set LastMergeDate = @lastMerge WHERE UserId = @userId";

        // Parameters bind by the anonymous object's property names, so lastMerge and userId must
        // match the @ placeholders in the query.
        db.Execute(q, new { lastMerge = mergeDate, userId = _profile.UserId.Value});
    }
}
