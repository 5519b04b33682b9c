/*
 * Sets InitialVersion on one row of events_streams, matched by the injected profile's user and a
 * stream id. The archiving job calls it right after deleting a stream's archived events, so the
 * stream row records the first version still held.
 */
using Dapper;
using TaskManager.Application;
using TaskManager.Application.DomainArchiving;
using TaskManager.Common.DataAccess;

namespace TaskManager.Local.Api.DomainArchiving;

public class UpdateStreamInitialVersionService : IUpdateStreamInitialVersion
{
    private readonly UserProfile _userProfile;
    private readonly IDbConnectionFactory _dbConnectionFactory;

    #region Queries

    private const string UpdateStreamInitialVersionQuery = """

                                                           UPDATE events_streams
                                                           SET InitialVersion = @initialVersion
                                                           WHERE OwnerUserId = @ownerUserId AND StreamId = @streamId
                                                           """;
    #endregion
    
    public UpdateStreamInitialVersionService(UserProfile userProfile, IDbConnectionFactory dbFactory)
    {
        _userProfile = userProfile;
        _dbConnectionFactory = dbFactory;
    }
    
    public void UpdateInitialVersion(string streamId, long version)
    {
        using var connection = _dbConnectionFactory.Create();

        // Parameters are added by name with DynamicParameters, and the long version is bound as
        // given.
        var queryParams = new DynamicParameters();
        queryParams.Add("@ownerUserId", _userProfile.UserId);
        queryParams.Add("@streamId", streamId);
        queryParams.Add("@initialVersion", version);
        
        // If no row matches the owner and stream, zero rows change and no error is raised, because
        // the affected-row count is discarded.
        connection.Execute(UpdateStreamInitialVersionQuery, queryParams);
    }
}
