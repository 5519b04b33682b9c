/*
 * Carries the tokens and user facts of an authentication result, mapped to snake_case JSON names
 * through Newtonsoft attributes; LoginResponse pairs it with a client id.
 */
using Newtonsoft.Json;

namespace TaskManager.Infrastructure.Auth;

public class AuthData
{
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }
    
    [JsonProperty("refresh_token")]
    public string RefreshToken { get; set; }
    
    [JsonProperty("token_type")]
    public string TokenType { get; set; }
    
    /// <summary>
    /// Has no JsonProperty attribute, so Newtonsoft reads and writes it under its own name; nothing
    /// in this class derives it from ExpiresIn.
    /// </summary>
    public DateTime ExpiresAt { get; set; }
    
    /// <summary>
    /// Relative lifetime as sent in expires_in, kept apart from the absolute ExpiresAt.
    /// </summary>
    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }
    
    [JsonProperty("user_id")]
    public string UserId { get; set; }
    
    [JsonProperty("user_email")]
    public string UserEmail { get; set; }
    
    [JsonProperty("user_display_name")]
    public string UserDisplayName { get; set; }
    
    [JsonProperty("user_created")]
    public bool UserCreated { get; set; }
    
    [JsonProperty("registration_code")]
    public string RegistrationCode { get; set; }
    
    [JsonProperty("account_id")]
    public long AccountId { get; set; }
    
    [JsonProperty("has_password_set")]
    public bool HasPasswordSet { get; set; }
    
    [JsonProperty("has_email_confirmed")]
    public bool HasEmailConfirmed { get; set; }
    
    [JsonProperty("external_token")]
    public string ExternalToken { get; set; }
    
    [JsonProperty("known_language")]
    public string KnownLanguage { get; set; }
}
