// Stand-in for the central server: the users it has signed in, and the bearer tokens it issues.
// A token names its user, so tokens stay valid across restarts; no password is kept or checked.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;

namespace CentralServer;

public class UserAccount
{
    public required string UserId { get; init; }
    public required string Email { get; init; }
    public string DisplayName { get; set; } = "";
    public string? Alias { get; set; }
    public string? KnownLanguage { get; set; }
    public bool Registered { get; set; }
    public bool HasPassword { get; set; }
    /// <summary>The user's own records were made at an earlier sign-in: the auth api's user_created.</summary>
    public bool SignedIn { get; set; }
}

public class UsersCatalog
{
    private const string TokenPrefix = "stand-in.";
    private readonly ConcurrentDictionary<string, UserAccount> _byId = new();

    public IEnumerable<UserAccount> All => _byId.Values;

    public UserAccount? ById(string userId) => _byId.GetValueOrDefault(userId);

    public UserAccount? ByEmail(string email) =>
        _byId.Values.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The user a sign-in names: a known user id, or else the account of that email or external
    /// identity, made on first sight with an id derived from it.
    /// </summary>
    public UserAccount GetOrAdd(string identity, string? displayName = null)
    {
        if (_byId.TryGetValue(identity, out var known))
            return known;
        var email = identity.Trim().ToLowerInvariant();
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(email));
        var userId = (BitConverter.ToInt64(hash, 0) & long.MaxValue).ToString();
        return _byId.GetOrAdd(userId, id => new UserAccount
        {
            UserId = id,
            Email = email,
            DisplayName = string.IsNullOrWhiteSpace(displayName) ? email.Split('@')[0] : displayName,
        });
    }

    public string IssueToken(UserAccount user, string kind) =>
        TokenPrefix + Base64UrlTextEncoder.Encode(Encoding.UTF8.GetBytes(
            string.Join('\n', kind, user.UserId, user.Email, user.DisplayName, Guid.NewGuid().ToString("N"))));

    /// <summary>
    /// The user a token of the given kind names, or null when it is not one this server issued.
    /// </summary>
    public UserAccount? FromToken(string? token, string kind)
    {
        if (token == null || !token.StartsWith(TokenPrefix))
            return null;
        try
        {
            var parts = Encoding.UTF8.GetString(Base64UrlTextEncoder.Decode(token[TokenPrefix.Length..])).Split('\n');
            if (parts.Length < 4 || parts[0] != kind)
                return null;
            return _byId.GetOrAdd(parts[1], id => new UserAccount { UserId = id, Email = parts[2], DisplayName = parts[3] });
        }
        catch (FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// The caller named by the bearer token of the request, or by the access_token query value
    /// that SignalR sends on web sockets.
    /// </summary>
    public UserAccount? Caller(HttpContext? context)
    {
        if (context == null)
            return null;
        string? token = context.Request.Query["access_token"];
        var header = context.Request.Headers.Authorization.ToString();
        if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            token = header["Bearer ".Length..].Trim();
        return FromToken(token, "access");
    }

    /// <summary>
    /// The sign-in response in the auth api's wire shape (AuthData).
    /// </summary>
    public Dictionary<string, object?> AuthData(UserAccount user, bool created) => new()
    {
        ["access_token"] = IssueToken(user, "access"),
        ["refresh_token"] = IssueToken(user, "refresh"),
        ["token_type"] = "Bearer",
        ["expires_in"] = 3600,
        ["user_id"] = user.UserId,
        ["user_email"] = user.Email,
        ["user_display_name"] = user.DisplayName,
        ["user_created"] = created,
        ["account_id"] = long.TryParse(user.UserId, out var accountId) ? accountId : 0,
        ["has_password_set"] = user.HasPassword,
        ["has_email_confirmed"] = true,
        ["known_language"] = user.KnownLanguage,
    };
}
