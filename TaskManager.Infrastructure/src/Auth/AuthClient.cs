/*
 * Client for the auth server's token and account endpoints. Each method creates a named HttpClient
 * from the factory and posts either form-encoded grant fields to connect/token or a JSON body to
 * an accounts route. Every method turns a 412 response into UnsupportedApiVersion. Most other
 * non-success responses are logged and return null, or a failed AccountRegistrationResult for the
 * registration calls. On success the returned AuthData is deserialized and its ExpiresAt is set
 * from ApplicationTime.UtcNow plus ExpiresIn. The external login methods skip that step when the
 * server sends back a RegistrationCode. Refresh gets its form fields from the injected
 * refresh-token impersonator and maps some 400 bodies to null or to UserNotExists.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Common;
using TaskManager.Common.ApiVersioning;
using TaskManager.Infrastructure.Http;
using Newtonsoft.Json;

namespace TaskManager.Infrastructure.Auth;

public class AuthClient : IAuthClient
{
    /// <summary>
    /// Shared serializer used only by Register and RegisterPasswordless, which deserialize straight
    /// from the response stream. The other methods read the body as a string and use JsonConvert.
    /// </summary>
    static readonly JsonSerializer Serializer = JsonSerializer.CreateDefault();

    private readonly IConfigureAuthClient _configuration;
    /// <summary>
    /// Builds the complete form field set for the refresh grant in Refresh; this class adds nothing
    /// to it.
    /// </summary>
    private readonly IImpersonateRefreshToken _refreshTokenImpersonator;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger _logger;

    public AuthClient(IConfigureAuthClient configuration, IImpersonateRefreshToken refreshTokenImpersonator, IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory)
    {
        _configuration = configuration;
        _refreshTokenImpersonator = refreshTokenImpersonator;
        _httpClientFactory = httpClientFactory;
        // The log category is the fixed string "AuthClient", not the type name.
        _logger = loggerFactory.CreateLogger("AuthClient");
    }

    /// <summary>
    /// Password grant using the configured client id. On success it returns the token data paired
    /// with that client id; any non-success status other than 412 gives null.
    /// </summary>
    public async Task<LoginResponse> Login(string userName, string password)
    {
        // Each call gets a fresh client from the factory. Disposing it is expected with
        // IHttpClientFactory, which manages the handler pipeline itself.
        using var httpClient = CreateHttpClient();
        var requestParameters = new Dictionary<string, string>
        {
            {"client_id", _configuration.ClientId},
            {"grant_type", "password"},
            {"username", userName},
            {"password", password}
        };
        using var loginContent = new FormUrlEncodedContent(requestParameters);
        using var response = await httpClient.PostAsync("connect/token", loginContent).ConfigureAwait(false);
        // 412 is checked before the general failure test, so an API version mismatch surfaces as
        // an exception instead of a null result.
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            // For 4xx responses this reads and logs the body; other failures log only the status
            // code.
            await LogFailedRequest(response);
            return null;
        }

        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        // ExpiresIn is a count of seconds. For example, a value of 3600 read when UtcNow is
        // 10:00:00 gives an ExpiresAt of 11:00:00.
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return new LoginResponse(authData, _configuration.ClientId);
    }    
        
    /// <summary>
    /// Swaps the source user's access token for tokens of the account with the target email, using
    /// the "impersonate" grant and the configured client id.
    /// </summary>
    public async Task<AuthData> Impersonate(ImpersonateParameters parameters)
    {
        // A null parameters object throws here, before any client is created or request is sent.
        ArgumentNullException.ThrowIfNull(parameters);
            
        using var httpClient = CreateHttpClient();
            
        using var loginContent = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            {"client_id", _configuration.ClientId},
            {"grant_type", "impersonate"},
            {"token", parameters.SourceUserAccessToken},
            {"target_account_email", parameters.TargetAccountEmail}
        });
        using var response = await httpClient.PostAsync("connect/token", loginContent).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            return null;
        }

        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return authData;
    }

    /// <summary>
    /// The grant type comes from loginParameters.ProviderType through PrepareConnectParameters.
    /// This method never sets a Google-specific value itself.
    /// </summary>
    public async Task<AuthData> LoginWithGoogle(ExternalLoginParameters loginParameters)
    {
        using var httpClient = CreateHttpClient();
        using var loginContent = new FormUrlEncodedContent(PrepareConnectParameters(_configuration.ClientId, loginParameters));
        using var response = await httpClient.PostAsync("connect/token", loginContent).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            return null;
        }
            
        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        // When the server returns a registration code, the data goes back as is and ExpiresAt
        // keeps its default value.
        if(authData.RegistrationCode != null)
            return authData;
        
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return authData;
    }

    /// <summary>
    /// Identical to LoginWithGoogle: the provider is chosen only by parameters.ProviderType.
    /// </summary>
    public async Task<AuthData> LoginWithApple(ExternalLoginParameters parameters)
    {
        using var httpClient = CreateHttpClient();
        using var loginContent = new FormUrlEncodedContent(PrepareConnectParameters(_configuration.ClientId, parameters));
        using var response = await httpClient.PostAsync("connect/token", loginContent).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            return null;
        }
            
        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        if(authData.RegistrationCode != null)
            return authData;
        
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return authData;
    }

    /// <summary>
    /// Unlike most methods here, the client id and secret come from the caller's parameters, not
    /// from _configuration.
    /// </summary>
    public async Task<AuthData> LoginWithSlack(LoginWithSlackParameters loginParameters)
    {
        var parameters = new Dictionary<string, string>
        {
            {"client_id", loginParameters.AuthClientId},
            {"client_secret", loginParameters.AuthClientSecret},
            {"grant_type", "slack"},
            {"user_id", loginParameters.SlackUserId}
        };
            
        using var httpClient = CreateHttpClient();
        using var loginContent = new FormUrlEncodedContent(parameters);
        using var response = await httpClient.PostAsync("connect/token", loginContent).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            return null;
        }
            
        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        // As with the other external logins, a response carrying a registration code is returned
        // without an expiry stamp.
        if(authData.RegistrationCode != null)
            return authData;
        
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return authData;
    } 
        
    /// <summary>
    /// Refresh grant whose form fields come entirely from the impersonator. The checks run in
    /// order: a 400 containing "invalid_grant" returns null without logging; 412 throws; a 400
    /// naming 410 or 404 throws UserNotExists; any other failure is logged and returns null.
    /// </summary>
    public async Task<AuthData> Refresh(string userName, string refreshToken)
    {
        var refreshParams = _refreshTokenImpersonator.Impersonate(userName, refreshToken);

        using var httpClient = CreateHttpClient();
        using var refreshContent = new FormUrlEncodedContent(refreshParams);
        using var response = await httpClient.PostAsync("connect/token", refreshContent).ConfigureAwait(false);
        // This check must come first: an expired or revoked refresh token ends quietly with null
        // and is not treated as an error.
        if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
        {
            var responseMessage = await response.Content.ReadAsStringAsync();
            // This is a substring test on the raw body, so any 400 body containing the text
            // invalid_grant matches.
            if (responseMessage != null && responseMessage.Contains("invalid_grant"))
            {
                return null;
            }
        }
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        // Only the quoted forms match. A body such as {"code":"404"} throws UserNotExists, while a
        // bare 404 number without quotes falls through to the logged null result.
        if (response.StatusCode == System.Net.HttpStatusCode.BadRequest && 
            response.Content != null)
        {
            var responseContent = await response.Content.ReadAsStringAsync();
            if (responseContent.Contains("\"410\"") ||
                responseContent.Contains("\"404\"")) { 
                
                throw new UserNotExists();
            }
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            return null;
        }

        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return authData;
    }

    /// <summary>
    /// Finishes a Google sign-up with the code from an earlier external login. It uses the
    /// "registration_code" grant with provider fixed to "GOOGLE".
    /// </summary>
    public async Task<AuthData> RegisterWithGoogle(string registrationCode, string knownLanguage)
    {
        var registerParams = new Dictionary<string, string>
        {
            {"client_id", _configuration.ClientId},
            {"grant_type", "registration_code"},
            {"code", registrationCode},
            {"knownLanguage", knownLanguage},
            {"provider", "GOOGLE"}
        };

        using var httpClient = CreateHttpClient();
        using var loginContent = new FormUrlEncodedContent(registerParams);
        using var response = await httpClient.PostAsync("connect/token", loginContent).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            return null;
        }            

        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return authData;    
    }

    /// <summary>
    /// Authorization-code grant that uses the caller's client credentials instead of the configured
    /// ones.
    /// </summary>
    public async Task<AuthData> Connect(string clientId, string clientSecret, string code, string redirectUri)
    {
        var connectParams = new Dictionary<string, string>
        {
            {"client_id", clientId},
            {"grant_type", "authorization_code"},
            {"code", code}            
        };

        // Null and empty both drop the field entirely, so a public client sends no client_secret
        // key at all.
        if (!String.IsNullOrEmpty(clientSecret))
        {
            connectParams.Add("client_secret", clientSecret);
        }

        // redirect_uri follows the same rule: it is sent only when it is non-empty.
        if (!string.IsNullOrEmpty(redirectUri))
        {
            connectParams.Add("redirect_uri", redirectUri);
        }

        using var httpClient = CreateHttpClient();
        using var loginContent = new FormUrlEncodedContent(connectParams);
        using var response = await httpClient.PostAsync("connect/token", loginContent).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            return null;
        }            

        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return authData;    
    }

    /// <summary>
    /// Same flow as RegisterWithGoogle, with provider fixed to "APPLE".
    /// </summary>
    public async Task<AuthData> RegisterWithApple(string registrationCode, string knownLanguage)
    {
        var registerParams = new Dictionary<string, string>
        {
            {"client_id", _configuration.ClientId},
            {"grant_type", "registration_code"},
            {"code", registrationCode},
            {"knownLanguage", knownLanguage},
            {"provider", "APPLE"}
        };

        using var httpClient = CreateHttpClient();
        using var loginContent = new FormUrlEncodedContent(registerParams);
        using var response = await httpClient.PostAsync("connect/token", loginContent).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            return null;
        }            

        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return authData;
    }

    /// <summary>
    /// Creates an account by posting JSON to "accounts". Known 400 error codes become specific
    /// RegistrationError values; every other failure becomes Unknown.
    /// </summary>
    public async Task<AccountRegistrationResult> Register(AccountRegisterRequest requestData)
    {
        // This overwrites the caller's object in place, so any ClientId the caller set is replaced
        // with the configured one.
        requestData.ClientId = _configuration.ClientId;
        using var httpClient = CreateHttpClient();
        using var body = new JsonContent(requestData);
        using var response = await httpClient.PostAsync("accounts", body).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            // The failure is logged before it is classified, so recognised errors also leave a
            // debug entry with the body.
            await LogFailedRequest(response);
            // Only 400 bodies are inspected; any other non-success status, such as a 500, maps
            // straight to Unknown.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                var responseMessage = await response.Content.ReadAsStringAsync();
                // Matching is a plain substring test on the raw body, so order only matters if a
                // body contains several codes.
                if (responseMessage.Contains("passwordTooWeak"))
                {
                    return AccountRegistrationResult.Fail(RegistrationError.TooWeakPassword);
                }
                if (responseMessage.Contains("emailTaken"))
                {
                    return AccountRegistrationResult.Fail(RegistrationError.EmailAlreadyTaken);
                }
                if (responseMessage.Contains("invalidPassword"))
                {
                    return AccountRegistrationResult.Fail(RegistrationError.InvalidPassword);
                }
            }
            // This is also reached by a 400 whose body matches none of the three codes.
            return AccountRegistrationResult.Fail(RegistrationError.Unknown);
        }

        // The body is read as a stream through a JsonTextReader rather than loaded into a string
        // first.
        await using var stream = await response.Content.ReadAsStreamAsync();
        using var sr = new StreamReader(stream);
        using var reader = new JsonTextReader(sr);
        var authData = Serializer.Deserialize<AuthData>(reader);
        // The expiry is stamped the same way as in the token methods.
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return AccountRegistrationResult.Success(authData);
    }

    /// <summary>
    /// Passwordless grant that sends the email together with the access code the user received. It
    /// returns a LoginResponse, as Login does.
    /// </summary>
    public async Task<LoginResponse> VerifyPasswordlessCode(string email, string code)
    {
        using var httpClient = CreateHttpClient();
        using var loginContent = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            {"client_id", _configuration.ClientId},
            {"grant_type", "passwordless"},
            {"email", email},
            {"access_code", code}
        });
        using var response = await httpClient.PostAsync("connect/token", loginContent).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            return null;
        }

        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return new LoginResponse(authData, _configuration.ClientId);        
    }

    /// <summary>
    /// Uses the same "passwordless" grant as VerifyPasswordlessCode, but sends only the magic-link
    /// token in place of email and code.
    /// </summary>
    public async Task<LoginResponse> VerifyMagicLink(string token)
    {
        using var httpClient = CreateHttpClient();
        using var loginContent = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            {"client_id", _configuration.ClientId},
            {"grant_type", "passwordless"},
            {"magic_link_token", token}
        });
        using var response = await httpClient.PostAsync("connect/token", loginContent).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            return null;
        }

        var authData = JsonConvert.DeserializeObject<AuthData>(await response.Content.ReadAsStringAsync());
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return new LoginResponse(authData, _configuration.ClientId);        
    }


    /// <summary>
    /// Passwordless sign-up against its own accounts route. The only 400 error it recognises is
    /// emailTaken; everything else is Unknown.
    /// </summary>
    public async Task<AccountRegistrationResult> RegisterPasswordless(PasswordlessRegisterRequest request)
    {
        // As in Register, the request object is changed in place to carry the configured client
        // id.
        request.ClientId = _configuration.ClientId;
        using var httpClient = CreateHttpClient();
        using var body = new JsonContent(request);
        using var response = await httpClient.PostAsync("accounts/passwordless/register", body).ConfigureAwait(false);
        if (response.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
        {
            throw new UnsupportedApiVersion(); 
        }
        if (!response.IsSuccessStatusCode)
        {
            await LogFailedRequest(response);
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                var responseMessage = await response.Content.ReadAsStringAsync();
                if (responseMessage.Contains("emailTaken"))
                {
                    return AccountRegistrationResult.Fail(RegistrationError.EmailAlreadyTaken);
                }
            }

            return AccountRegistrationResult.Fail(RegistrationError.Unknown);
        }

        await using var stream = await response.Content.ReadAsStreamAsync();
        using var sr = new StreamReader(stream);
        using var reader = new JsonTextReader(sr);
        var authData = Serializer.Deserialize<AuthData>(reader);
        authData.ExpiresAt = ApplicationTime.UtcNow.AddSeconds(authData.ExpiresIn);
        return AccountRegistrationResult.Success(authData);
    }

    /// <summary>
    /// CallerMemberName fills methodName with the calling method, so a failure inside Refresh is
    /// logged as "Refresh".
    /// </summary>
    private async Task LogFailedRequest(HttpResponseMessage response, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
    {
        // The body is read only for 4xx statuses and logged at Debug. All other statuses are
        // logged at Error with just the code.
        if (IsBadRequest(response))
        {
            var content = await response.Content.ReadAsStringAsync();
            Log.BadRequest(_logger, methodName, content);
            return;
        }

        Log.RequestError(_logger, methodName, response.StatusCode);
    }

    private static bool IsBadRequest(HttpResponseMessage response)
    {
        // This covers the whole 4xx range despite the name. For example, 404 and 412 return true,
        // while 399 and 500 return false.
        return (int)response.StatusCode >= 400 && ((int)response.StatusCode) < 500;
    }
        
    /// <summary>
    /// Always sends client_id, grant_type and known_language, even when their values are null. Each
    /// optional field is added only when its Has flag is set, and external_client_id only when it
    /// is not null or whitespace.
    /// </summary>
    private Dictionary<string, string> PrepareConnectParameters(string clientId, ExternalLoginParameters loginParameters)
    {
        var connectParams = new Dictionary<string, string>
        {
            {"client_id", clientId},
            {"grant_type", loginParameters.ProviderType},
            {"known_language", loginParameters.KnownLanguage}            
        };

        if (loginParameters.HasCode)
            connectParams.Add("code", loginParameters.Code);

        if (loginParameters.HasAccessToken)
            connectParams.Add("access_token", loginParameters.AccessToken);

        if (loginParameters.HasIdToken)
            connectParams.Add("id_token", loginParameters.IdToken);

        if (loginParameters.HasName)
            connectParams.Add("name", loginParameters.Name);
            
        if (loginParameters.HasApiKey)
            connectParams.Add("api_key", loginParameters.ApiKey);
            
        if (loginParameters.HasUserId)
            connectParams.Add("user_id", loginParameters.UserId);

        if (!string.IsNullOrWhiteSpace(loginParameters.ExternalClientId))
        {
            connectParams.Add("external_client_id", loginParameters.ExternalClientId);
        }
            
        return connectParams;
    }

    /// <summary>
    /// Logging delegates are built once with LoggerMessage.Define, so each call avoids re-parsing
    /// the message template.
    /// </summary>
    private static class Log
    {
        /// <summary>
        /// Bad requests are logged at Debug with the full response body.
        /// </summary>
        private static readonly Action<ILogger, string, string, Exception> BadRequestMessage
            = LoggerMessage.Define<string, string>(
                LogLevel.Debug,
                new EventId(0, "BadRequest"),
                "{MethodName} finished with bad request and content '{Content}'");

        public static void BadRequest(ILogger logger, string methodName, string content)
        {
            BadRequestMessage(logger, methodName, content, null);
        }
        
        /// <summary>
        /// Both messages use event id 0 and are told apart only by their event names.
        /// </summary>
        private static readonly Action<ILogger, string, System.Net.HttpStatusCode, Exception> RequestErrorMessage
            = LoggerMessage.Define<string, System.Net.HttpStatusCode>(
                LogLevel.Error,
                new EventId(0, "RequestError"),
                "Request {MethodName} failed with status code {ResponseStatusCode}");

        public static void RequestError(ILogger logger, string methodName, System.Net.HttpStatusCode responseStatus)
        {
            RequestErrorMessage(logger, methodName, responseStatus, null);
        }
    }

    /// <summary>
    /// Uses the named client registered by AddAuthHttpClient. Its BaseAddress is what the relative
    /// paths such as "connect/token" resolve against.
    /// </summary>
    private HttpClient CreateHttpClient()
    {
        return _httpClientFactory.CreateClient(AuthHttpClient.NAME);
    }
}
