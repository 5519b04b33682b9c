/*
 * Builds an expiring token with HMAC-SHA256, keyed with the configured secret. The hashed text
 * joins the lowercased ids, the same secret and the expiry ticks. The result holds the lowercase
 * hex digest and its expiry.
 */
using System.Security.Cryptography;
using TaskManager.Common.TimeTokens;

namespace TaskManager.Common.TimeTokens;

public class TimeTokenGenerator(IConfigureTimeTokens configuration) : IGenerateTimeToken
{
    public TimeToken GetToken(string id, string issueId, string issueOwnerId, DateTime? validTo = null)
    {
        //HMAC

        var expirationTime = validTo ?? DateTime.UtcNow + configuration.ValidityPeriod;
        // Without validTo, the expiry is the current UTC time plus the configured validity period.
        var dataString = $"id={id}&issueId={issueId}&issueOwnerId={issueOwnerId}";

        // The expiry ticks are hashed along with the data, so recomputing needs exactly the same
        // expiry. The 32-byte digest becomes 64 hex characters.
        var hashString = $"{dataString.ToLowerInvariant()}:{configuration.Secret}:{expirationTime.Ticks}";
        var hashBytes = System.Text.Encoding.UTF8.GetBytes(hashString);
        var keyBytes = System.Text.Encoding.UTF8.GetBytes($"{configuration.Secret}");
        var hmacHashBytes = HMACSHA256.HashData(keyBytes, hashBytes);
        var tokenValue = string.Concat(hmacHashBytes.Select(x => x.ToString("x2")));
        return new TimeToken(tokenValue, expirationTime);
    }
}
