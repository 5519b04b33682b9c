/*
 * Resolves an API key to its owner's id and profile display name with a Dapper query over the key
 * and profile tables.
 */
using System.Data;
using Dapper;
using TaskManager.Common.DataAccess;

namespace TaskManager.Infrastructure.Auth.ApiKeyAuthentication;

public class ApiKeyIdentityService : IApiKeyIdentityService
{
    private readonly IDbConnectionFactory _dbConnectionFactory;

    public ApiKeyIdentityService(IDbConnectionFactory dbConnectionFactory)
    {
        _dbConnectionFactory = dbConnectionFactory;
    }

    /// <summary>
    /// Returns null when no row matches, which includes a key whose user has no profile row because
    /// of the inner join; more than one match throws InvalidOperationException.
    /// </summary>
    public async Task<ApiKeyIdentity> GetIdentityAsync(string apiKey)
    {
        using IDbConnection db = _dbConnectionFactory.Create();
        return await db.QuerySingleOrDefaultAsync<ApiKeyIdentity>(@"
SELECT ak.UserId AS UserId, p.DisplayName AS Username
FROM [auth].[ApiKeys] ak
JOIN [userProfiles].[Profiles] p ON p.UserId = ak.UserId
WHERE [ak].[Key] = @apiKey
", new { apiKey });
    }
}
