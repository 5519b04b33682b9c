/*
 * Dapper-based access to the profiles database, where each method opens its own connection from
 * the factory and disposes it on return. Profile reads add a derived ClientName column built from
 * the start of InstanceId. Store inserts or updates depending on whether a row for the user
 * already exists. The credential methods write tokens only when the stored tokens still match the
 * expected ones. The schema version lives as a single row in application_schema.
 */
using System.Data;
using System.Data.Common;
using Dapper;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.DB;
using TaskManager.Domain.Users;
using TaskManager.Local.Api.Infrastructure.Synchronization;

namespace TaskManager.Local.Api.Infrastructure.Users;

public class UserProfilesStore : IUserProfilesStore
{
    private readonly ICreateProfilesDbConnection _dbConnectionFactory;

    public UserProfilesStore(ICreateProfilesDbConnection dbConnectionFactory)
    {
        _dbConnectionFactory = dbConnectionFactory;
    }

    public string GetApplicationDatabaseVersion()
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        // QuerySingleOrDefault returns null when the table is empty, and `limit 1` keeps several
        // rows from making it throw.
        const string query = "select Version from application_schema limit 1";
        return db.QuerySingleOrDefault<string>(query);
    }

    public void SetApplicationDatabaseVersion(string version)
    {
        using IDbConnection db = _dbConnectionFactory.Create();

        // BeginTransaction needs an open connection, so the connection is opened explicitly here.
        if (db.State != ConnectionState.Open)
        {
            db.Open();
        }
        
        using IDbTransaction transaction = db.BeginTransaction();
        
        // The delete and the insert share one transaction so the table ends with exactly one
        // version row. If the insert throws, the transaction is disposed without Commit and the
        // old row stays.
        const string clearTableQuery = "delete from application_schema";
        db.Execute(clearTableQuery, transaction: transaction);
        
        const string storeQuery = "insert into application_schema(Version) values (@version)";
        db.Execute(storeQuery, new { version }, transaction);
        
        transaction.Commit();
    }

    private bool CheckIfColumnExists(string tableName, string columnName)
    {
        const string query = "SELECT count(1) FROM pragma_table_info(@tableName) where name = @columnName";
        using IDbConnection db = _dbConnectionFactory.Create();
        long result = db.ExecuteScalar<long>(query, new { tableName, columnName });
        return result == 1;
    }

    public IEnumerable<UserProfile> GetAll()
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        // SQLite's substr treats position 0 as just before the first character, so length 9 yields
        // 8 characters. An InstanceId of "3fa2c9e1..." gives the ClientName "3fa2c9e1.local".
        const string query = "select *, substr(InstanceId, 0, 9) || '.local' as ClientName from profiles";
        return db.Query<UserProfile>(query);
    }

    public IEnumerable<UserProfile> GetUninitializedAccounts()
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        const string query = "select *, substr(InstanceId, 0, 9) || '.local' as ClientName from profiles where IsInitialized = 0";
        return db.Query<UserProfile>(query);
    }

    public UserProfile? GetCurrentProfile()
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        // If no row is current the result is null. If several rows are current, whichever row
        // SQLite returns first wins.
        const string query = "select *, substr(InstanceId, 0, 9) || '.local' as ClientName from profiles where IsCurrent = 1";
        return db.QueryFirstOrDefault<UserProfile>(query);
    }

    /// <summary>
    /// This blocks on the async query through .Result, so failures surface wrapped in an
    /// AggregateException.
    /// </summary>
    public UserProfile? GetByUserId(Id<User> userId) => GetByUserIdAsync(userId).Result;

    public async Task<UserProfile?> GetByUserIdAsync(Id<User> userId)
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        UserProfile? profile = await db.QueryFirstOrDefaultAsync<UserProfile>(
            "select *, substr(InstanceId, 0, 9) || '.local' as ClientName from profiles where UserId = @userId",
            new { userId = userId.Value }
        );

        return profile;
    }
    
    public void Store(UserProfile userProfile, bool isCurrent)
    {
        // A null profile is ignored without an error.
        if (userProfile is null)
        {
            return;
        }
        
        if (ProfileExists((string)userProfile.UserId))
        {
            using IDbConnection db = _dbConnectionFactory.Create();
            // Existing rows get only ConnectionString, BasePath, IsCurrent and DisplayName
            // rewritten. Tokens, ExpiresAt, CreatedAt and InstanceId keep their stored values
            // because the SQL names no other columns.
            db.Execute(@"
                        update profiles
                        set ConnectionString = @connectionString,
                            BasePath = @basePath,  
                            IsCurrent = @isCurrent,
                            DisplayName = @displayName
                        where UserId = @userId
                    ",
                new
                {
                    userId = userProfile.UserId.Value,
                    displayName = userProfile.DisplayName,
                    connectionString = userProfile.ConnectionString,
                    basePath = userProfile.BasePath,
                    accessToken = userProfile.AccessToken,
                    refreshToken = userProfile.RefreshToken,
                    tokenType = userProfile.TokenType,
                    expiresAt = userProfile.ExpiresAt,
                    isCurrent = isCurrent
                });
        }
        else
        {
            using IDbConnection db = _dbConnectionFactory.Create();
            // New rows get CreatedAt in UTC and an InstanceId of 16 random bytes rendered as 32
            // lowercase hex characters, which feeds the ClientName above.
            db.Execute(@"
                        insert into profiles(UserId, DisplayName, ConnectionString, BasePath, AccessToken, RefreshToken, TokenType, ExpiresAt, IsCurrent, CreatedAt, InstanceId)
                        values(@userId, @displayName, @connectionString, @basePath, @accessToken, @refreshToken, @tokenType, @expiresAt, @isCurrent, @createdAt, lower(hex(randomblob(16))))
                    ",
                new
                {
                    userId = userProfile.UserId.Value,
                    displayName = userProfile.DisplayName,
                    connectionString = userProfile.ConnectionString,
                    basePath = userProfile.BasePath,
                    accessToken = userProfile.AccessToken,
                    refreshToken = userProfile.RefreshToken,
                    tokenType = userProfile.TokenType,
                    expiresAt = userProfile.ExpiresAt,
                    isCurrent = isCurrent,
                    createdAt = DateTime.UtcNow
                }
            );
        }
    }

    public async Task RemoveAuthDataAsync(Id<User> userId)
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        // Logging out clears the tokens and the current flag but keeps the row and its ExpiresAt.
        string contactUpdateQuery =
            @"UPDATE profiles 
                            SET AccessToken = null, 
                                RefreshToken = null, 
                                TokenType = NULL,
                                IsCurrent = 0
                            WHERE UserId = @userId";

        await db.ExecuteAsync(contactUpdateQuery, new { userId }); 
    }

    public void ClearExpiredCredentials(UserProfile? profile, string accessToken, string refreshToken)
    {
        if (profile is null)
        {
            return;
        }
        
        using IDbConnection db = _dbConnectionFactory.Create();
        // Tokens are cleared only if the stored pair still equals the given pair. If a newer pair
        // has already been stored, no row matches and nothing changes.
        string contactUpdateQuery =
            @"UPDATE profiles 
                            SET AccessToken = null, 
                                RefreshToken = null, 
                                TokenType = NULL
                            WHERE UserId = @userId
                              AND AccessToken = @accessToken
                              AND RefreshToken = @refreshToken";

        db.Execute(contactUpdateQuery, new
        {
            userId = profile.UserId.Value,
            accessToken = accessToken,
            refreshToken = refreshToken
        }); 
    }

    public void SetCredentials(UserProfile? profile, string accessToken, string refreshToken, string tokenType, DateTime expiresAt)
    {
        if (profile is null)
        {
            return;
        }
        
        using IDbConnection db = _dbConnectionFactory.Create();
        
        // This is a compare-and-set update. For example, if the profile was loaded holding token A
        // and another writer has since stored B, then AccessToken = A fails and the new tokens are
        // not written. A null in-memory token matches only a null stored token, because `= NULL`
        // is never true.
        string contactUpdateQuery =
            @"UPDATE profiles 
                            SET AccessToken = @accessToken, 
                                RefreshToken = @refreshToken, 
                                TokenType = @tokenType,
                                ExpiresAt = @expiresAt
                            WHERE UserId = @userId
                              AND (AccessToken IS NULL OR AccessToken = @currentAccessToken)
                              AND (RefreshToken IS NULL OR RefreshToken = @currentRefreshToken)";

        db.Execute(contactUpdateQuery, new
        {
            userId = profile.UserId.Value,
            accessToken = accessToken,
            refreshToken = refreshToken,
            tokenType = tokenType,
            expiresAt = expiresAt,
            currentAccessToken = profile.AccessToken,
            currentRefreshToken = profile.RefreshToken,
        }); 
    }

    public bool IsInitialized()
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        const string query = "select 1 from profiles limit 1";
        // The result is true as soon as any profile row exists, for any user.
        return db.QuerySingleOrDefault(query) != null;
    }

    public void MarkAsUpgraded(UserProfile profile)
    {
        // The in-memory flag must already be true, and this call only persists it. A profile with
        // HasSchemaUpgraded false writes nothing.
        if (!profile.HasSchemaUpgraded)
        {
            return;
        }
        
        using IDbConnection db = _dbConnectionFactory.Create();
        const string query = "update profiles set HasSchemaUpgraded = 1 WHERE UserId = @userId";
        db.Execute(query, new
        {
            userId = profile.UserId.Value
        });
    }

    public void ResetRebuildViews(UserProfile profile)
    {
        // The column is set to 0 only when the in-memory RebuildViews is already false. When it is
        // true the method returns without writing.
        if (profile.RebuildViews)
        {
            return;
        }
        
        using IDbConnection db = _dbConnectionFactory.Create();
        const string query = "update profiles set RebuildViews = 0 WHERE UserId = @userId";
        db.Execute(query, new
        {
            userId = profile.UserId.Value
        });
    }

    public void MarkAsInitialized(UserProfile profile)
    {
        // As with MarkAsUpgraded, the database is written only if the in-memory IsInitialized is
        // already true.
        if (!profile.IsInitialized)
        {
            return;
        }
        
        using IDbConnection db = _dbConnectionFactory.Create();
        const string query = "update profiles set IsInitialized = 1 WHERE UserId = @userId";
        db.Execute(query, new
        {
            userId = profile.UserId.Value
        });   
    }

    public void SetHasPassword(UserProfile profile)
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        const string query = "update profiles set HasPassword = 1 WHERE UserId = @userId";
        db.Execute(query, new
        {
            userId = profile.UserId.Value
        });   
    }

    private bool ProfileExists(string userId)
    {
        const string query = "select 1 from profiles where UserId = @userId";
        using IDbConnection db = _dbConnectionFactory.Create();
        return db.QuerySingleOrDefault(query, new { userId }) != null;
    }

    public void DisableSynchronization(UserProfile profile)
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        const string query = "update profiles set HasSynchronizationEnabled = 0 WHERE UserId = @userId";
        db.Execute(query, new
        {
            userId = profile.UserId.Value
        });
    }

    public void RestoreSynchronization()
    {
        // The column check lets this run against databases whose profiles table has no
        // HasSynchronizationEnabled column, and it re-enables synchronization for every profile.
        if (CheckIfColumnExists("profiles", "HasSynchronizationEnabled"))
        {
            using IDbConnection db = _dbConnectionFactory.Create();
            const string query = "update profiles set HasSynchronizationEnabled = 1";
            db.Execute(query);
        }
    }

    public void RestoreSynchronization(Id<User> userId)
    {
        if (CheckIfColumnExists("profiles", "HasSynchronizationEnabled"))
        {
            using IDbConnection db = _dbConnectionFactory.Create();
            const string query = "update profiles set HasSynchronizationEnabled = 1 where UserId = @userId";
            db.Execute(query, new { userId });
        }
    }

    public async Task DeleteAsync(Id<User> userId)
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        string deleteQuery =
            @"DELETE FROM profiles WHERE UserId = @userId";

        // A missing user deletes zero rows without error.
        await db.ExecuteAsync(deleteQuery, new { userId }); 
    }

    public async Task SetEmail(Id<User> userId, string newEmail)
    {
        using var db = _dbConnectionFactory.Create();
        // The new email is written into the DisplayName column.
        var query = "UPDATE profiles SET DisplayName = @newEmail WHERE UserId = @userId";
        await db.ExecuteAsync(query, new { userId = userId.Value, newEmail });
    }

}
