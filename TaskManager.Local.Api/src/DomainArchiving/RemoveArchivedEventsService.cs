/*
 * Deletes events of one stream, for the injected profile's user, whose EventId is lower than the
 * archiving event's id.
 */
using Dapper;
using TaskManager.Application;
using TaskManager.Application.DomainArchiving;
using TaskManager.Common.DataAccess;

namespace TaskManager.Local.Api.DomainArchiving;

public class RemoveArchivedEventsService : IRemoveArchivedEvents
{
    private readonly UserProfile _userProfile;
    private readonly IDbConnectionFactory _dbConnectionFactory;

    #region SQL

    /// <summary>
    /// The comparison is strict. With archivingEventId 500, events with ids up to 499 are deleted
    /// and event 500 stays. Events of other streams or owners are untouched.
    /// </summary>
    private const string RemoveEventsQueryText = """

                                                 DELETE
                                                 FROM events
                                                 WHERE OwnerUserId = @ownerUserId AND StreamId = @streamId AND EventId < @archivingEventId
                                                 """;

    #endregion

    /// <summary>
    /// Deletions are always limited to _userProfile.UserId, the profile this instance was
    /// constructed with.
    /// </summary>
    public RemoveArchivedEventsService(UserProfile userProfile, IDbConnectionFactory dbFactory)
    {
        _userProfile = userProfile;
        _dbConnectionFactory = dbFactory;
    }
    
    public void RemoveArchivedEvents(string streamId, int archivedVersion, long archivingEventId)
    {
        using var connection = _dbConnectionFactory.Create();
        connection.Execute(RemoveEventsQueryText, 
            new
            {
                ownerUserId = _userProfile.UserId,
                streamId = streamId,
                archivedVersion = archivedVersion,
                archivingEventId = archivingEventId
            });
    }
}
