/*
 * Immutable input for a login through an external provider, built only through the static
 * factories because both constructors are private. Each Google factory sets the shared Google
 * provider value, the known language and exactly one credential: a code, an access token or an ID
 * token. The Apple factory sets a code and a name, and also an external client id. Callers use the
 * Has flags to see which credential is present, so downstream code can branch on the kind of login
 * without checking the provider.
 */
namespace TaskManager.Infrastructure.Auth;

public class ExternalLoginParameters
{
    public string Code { get; }
    
    public string AccessToken  { get; }
    
    public string IdToken  { get; }
        
    public string ProviderType { get; }
        
    public string Name { get; }
        
    public string KnownLanguage { get; }
        
    public string ApiKey { get; }

    public string UserId { get; }
    
    public string ExternalClientId { get; private set; }

    /// <summary>
    /// Whitespace-only values count as absent: Code "  " gives HasCode false, the same as null.
    /// </summary>
    public bool HasCode => !string.IsNullOrWhiteSpace(Code);
    
    public bool HasAccessToken => !string.IsNullOrWhiteSpace(AccessToken);
    
    public bool HasIdToken => !string.IsNullOrWhiteSpace(IdToken);

    public bool HasName => !string.IsNullOrWhiteSpace(Name);
    
    public bool HasApiKey => !string.IsNullOrWhiteSpace(ApiKey);

    public bool HasUserId => !string.IsNullOrWhiteSpace(UserId);

    private ExternalLoginParameters(
        string providerType, 
        string code,
        string accessToken,
        string idToken,
        string name,
        string knownLanguage,
        string apiKey)
    {
        Code = code;
        AccessToken = accessToken;
        ProviderType = providerType;
        IdToken = idToken;
        
        Name = name;
        KnownLanguage = knownLanguage;
        ApiKey = apiKey;
    }
    
    private ExternalLoginParameters(
        string providerType, 
        string code,
        string apiKey,
        string userId)
    {
        Code = code;
        ProviderType = providerType;
        ApiKey = apiKey;
        UserId = userId;
    }

    /// <summary>
    /// Example: GoogleWithIdToken("abc", "en") leaves Code and AccessToken null, so HasIdToken is
    /// true and HasCode and HasAccessToken are false.
    /// </summary>
    public static ExternalLoginParameters GoogleWithCode(string code, string knownLanguage) =>
        new("gauth", code, null, null, null, knownLanguage, null);
    
    public static ExternalLoginParameters GoogleWithAccessToken(string accessToken, string knownLanguage) =>
        new("gauth", null, accessToken, null, null, knownLanguage, null);

    public static ExternalLoginParameters GoogleWithIdToken(string idToken, string knownLanguage) =>
        new("gauth", null, null, idToken, null, knownLanguage, null);
    
    /// <summary>
    /// ExternalClientId has a private setter, which the object initializer may use only because
    /// this code sits inside the class.
    /// </summary>
    public static ExternalLoginParameters AppleWithCode(string code, string name, string knownLanguage, string appleClientId) =>
        new("appleid", code, null, null,  name, knownLanguage, null)
        {
            ExternalClientId = appleClientId
        };
}
