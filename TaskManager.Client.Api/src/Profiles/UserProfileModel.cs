/*
 * Carries a user profile as JSON with Newtonsoft snake_case names and is used by the profile
 * endpoints for both the short and the full view.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Profiles;

public class UserProfileModel
{
    [JsonProperty("display_name")]
    public string DisplayName { get; set; }

    public Id<User> UserId { get; set; }

    [JsonProperty("access_token")]
    public string AccessToken { get; set; }

    [JsonProperty("refresh_token")]
    public string RefreshToken { get; set; }

    [JsonProperty("token_type")]
    public string TokenType { get; set; }

    [JsonProperty("client_name")]
    public string ClientName { get; set; }

    [JsonProperty("expires_at")]
    public DateTime ExpiresAt { get; set; }

    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    /// <summary>
    /// Serialised as has_password; the property is an int, not a bool, so clients receive a number.
    /// </summary>
    [JsonProperty("has_password")]
    public int HasPasswordSet { get; set; }

    /// <summary>
    /// IsoDateTimeConverter writes ISO 8601 text, and because the controller marks the value as
    /// Utc, the output ends in Z.
    /// </summary>
    [JsonProperty("created_at")]
    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime CreatedAt { get; set; }
}
