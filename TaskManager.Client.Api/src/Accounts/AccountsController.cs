/*
 * Serves the accounts HTTP routes: password and passwordless registration, login, code-based
 * connect, passwordless verification, logout and password change. Each sign-in path first gets
 * auth data from IAuthClient. It then passes that data, the request's device id, a language and
 * sometimes a time zone to IInitializeUserProfile. It reports the client version without waiting
 * and returns a UserProfileModel that combines the profile's id and name with the auth tokens.
 * Logout reads the injected UserProfile, while ChangePassword reads the current profile from
 * IUserProfilesService and then logs in again to get fresh tokens.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application;
using TaskManager.Client.Api.Accounts.Model;
using TaskManager.Client.Api.Infrastructure;
using TaskManager.Client.Api.Profiles;
using TaskManager.Common;
using TaskManager.Common.Extensions.Task;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Infrastructure.Accounts;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Mvc;
using TaskManager.Infrastructure.Mvc.ClientInfo;

namespace TaskManager.Client.Api.Accounts;

[Route("accounts")]
public class AccountsController : ControllerBase
{
    private readonly IUserProfilesService _profilesService;
    private readonly IAuthClient _authClient;
    private readonly IAccountsClient _accountsClient;
    /// <summary>
    /// Profile of the caller as supplied by dependency injection; only Logout reads it, and a null
    /// value or an unspecified id there means there is nothing to log out.
    /// </summary>
    private readonly UserProfile _userProfile;
    private readonly IInitializeUserProfile _userProfileInitializer;
    private readonly IReportClientVersion _clientAppReporter;

    public AccountsController(
        IUserProfilesService profilesService,
        IAuthClient authClient,
        IAccountsClient accountsClient,
        UserProfile userProfile,
        IInitializeUserProfile userProfileInitializer,
        IReportClientVersion clientAppReporter)
    {
        _profilesService = profilesService;
            
        _authClient = authClient;
        _accountsClient = accountsClient;
        _userProfile = userProfile;
        _userProfileInitializer = userProfileInitializer;
        _clientAppReporter      = clientAppReporter;
    }

    [HttpPost("register")]
    [AllowAnonymous]
    public async Task<ActionResult> Register([FromBody] AccountRegisterModel model)
    {
        // The using declaration disposes the activity scope when the method returns on any path,
        // so the early BadRequest exits are covered too.
        using var ac = ActivityScope.Start("register");

        // The Required attributes on AccountRegisterModel feed ModelState, so a body lacking
        // Email, Password or DisplayName returns 400 with the validation errors and never reaches
        // the auth client.
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        // TimeZone is not part of the registration request; it is kept for the profile
        // initialization below, which can only run once the account exists.
        var result = await _authClient.Register(new AccountRegisterRequest
        {
            Email = model.Email,
            Password = model.Password,
            DisplayName = model.DisplayName,
            KnownLanguage = model.KnownLanguage,
            MarketingAgreement = model.MarketingAgreement,
        });

        if (!result.IsSuccessful)
        {
            // An existing user yields the emailRegistered flag. InvalidEmail and
            // UserCreationNotAllowed both yield the same invalidEmail flag, so the client cannot
            // tell them apart. Any other error becomes a bare 500.
            return result.Error switch
            {
                RegistrationError.UserExists             => BadRequest(new { emailRegistered = true }),
                RegistrationError.InvalidEmail           => BadRequest(new { invalidEmail = true }),
                RegistrationError.UserCreationNotAllowed => BadRequest(new { invalidEmail = true }),
                _ => StatusCode(500),
            };
        }

        var authData = result.AuthData;

        var deviceId = Request.GetDeviceId();
        // Language and time zone come straight from the request body here, with no fallback to the
        // language in the auth data as the other sign-in paths have.
        var userProfile = await _userProfileInitializer.InitializeUserProfile(result.AuthData, deviceId, model.KnownLanguage, model.TimeZone);
            
        // The response is built without waiting for the version report.
        ReportClientVersion(result.AuthData.UserId, Request);

        // Id and display name come from the initialized profile, while tokens and expiry come from
        // the auth data, so both steps above must succeed before this response is sent.
        return Ok(new UserProfileModel
        {
            UserId = userProfile.UserId.Value,
            DisplayName = userProfile.DisplayName,
            AccessToken = authData.AccessToken,
            RefreshToken = authData.RefreshToken,
            TokenType = authData.TokenType,
            ExpiresAt = authData.ExpiresAt,
            ExpiresIn = authData.ExpiresIn
        });
    }
        
    [HttpPost("login")]
    [ApiVersionNeutral]
    [AllowAnonymous]
    public async Task<ActionResult<UserData>> Login(LoginModel model)
    {
        using var ac = ActivityScope.Start("login");
            
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        var loginResponse = await _authClient.Login(model.UserName, model.Password);

        // The null-conditional covers both a null response and a response without auth data;
        // either one becomes a 401 with no detail on why the login failed.
        var authData = loginResponse?.AuthData;

        if (authData == null)
        {
            return Unauthorized();
        }

        // A language sent by the client wins over the one in the auth data; a null KnownLanguage
        // in the model with "de" in the auth data gives "de".
        var knownLanguage = model.KnownLanguage ?? authData.KnownLanguage;

        var deviceId = Request.GetDeviceId();
        var userProfile = await _userProfileInitializer.InitializeUserProfile(authData, deviceId, knownLanguage, model.TimeZone);
            
        ReportClientVersion(authData.UserId, Request);

        return Ok(new UserProfileModel
        {
            UserId = userProfile.UserId.Value,
            DisplayName = userProfile.DisplayName,
            AccessToken = authData.AccessToken,
            RefreshToken = authData.RefreshToken,
            TokenType = authData.TokenType,
            ExpiresAt = authData.ExpiresAt,
            ExpiresIn = authData.ExpiresIn
        });
    }

    /// <summary>
    /// Shares the connect route with Connect_Body. The Consumes constraint sends form-encoded posts
    /// here and other content types to the action without it, so both bodies reach the same Connect
    /// logic.
    /// </summary>
    [HttpPost("connect")]
    [ApiVersionNeutral]
    [AllowAnonymous]
    [Consumes("application/x-www-form-urlencoded")]
    public Task<ActionResult<UserData>> Connect_Form([FromForm] ConnectModel model)
    {
        return Connect(model);
    }

    [HttpPost("connect")]
    [ApiVersionNeutral]
    [AllowAnonymous]
    public Task<ActionResult<UserData>> Connect_Body([FromBody] ConnectModel model)
    {
        return Connect(model);
    }
        
    /// <summary>
    /// ModelState reflects whichever of the two bindings ran before this shared body.
    /// </summary>
    private async Task<ActionResult<UserData>> Connect(ConnectModel model)
    {
        using var ac = ActivityScope.Start("connect");

        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        // Exchanges the client id, client secret, code and redirect URI for auth data; a null
        // result means the exchange failed and yields 401.
        var authData = await _authClient.Connect(model.ClientId, model.ClientSecret, model.Code, model.RedirectUri);

        if (authData == null)
        {
            return Unauthorized();
        }

        var deviceId = Request.GetDeviceId();
        var knownLanguage = model.KnownLanguage ?? authData.KnownLanguage;
        // Calls the initializer without a time zone argument, unlike the login and registration
        // paths.
        var userProfile = await _userProfileInitializer.InitializeUserProfile(authData, deviceId, knownLanguage);

        ReportClientVersion(authData.UserId, Request);

        return Ok(new UserProfileModel
        {
            UserId = userProfile.UserId.Value,
            DisplayName = userProfile.DisplayName,
            AccessToken = authData.AccessToken,
            RefreshToken = authData.RefreshToken,
            TokenType = authData.TokenType,
            ExpiresAt = authData.ExpiresAt,
            ExpiresIn = authData.ExpiresIn
        });
    }

    /// <summary>
    /// AllowAnonymous admits callers without a signed-in user, so this route answers them instead
    /// of rejecting them.
    /// </summary>
    [HttpPost("logout")]
    [ApiVersionNeutral]
    [AllowAnonymous]
    public async Task<ActionResult<UserData>> Logout()
    {
        // A missing profile and a profile whose id is unspecified both count as already logged out
        // and return 200 without calling the profiles service, so repeating a logout also returns
        // 200.
        if (_userProfile is null || Id.IsUnspecified((string)_userProfile?.UserId))
        {
            return Ok();
        }

        var deviceId = Request.GetDeviceId();
        // The device id from the request is sent along with the user id, so the profiles service
        // learns which device is logging out.
        await _profilesService.LogOutAsync(_userProfile.UserId, deviceId);

        return Ok();
    }

    /// <summary>
    /// Unlike the other actions this one has no AllowAnonymous, so the application's default
    /// authorization rules apply to it.
    /// </summary>
    [HttpPost("changePassword")]
    public async Task<ActionResult<ChangePasswordData>> ChangePassword(ChangePasswordModel model)
    {
        using var ac = ActivityScope.Start("change-password");

        // Reads the current profile from the profiles service rather than the injected
        // _userProfile that Logout uses. A null profile, or one without credentials, returns 401
        // before the password change is attempted.
        var userProfile = _profilesService.GetCurrentUserProfile();

        if (userProfile is null || (userProfile.HasCredentials == false))
        {
            return Unauthorized();
        }

        var data = await _accountsClient.ChangePassword(model.OldPassword, model.NewPassword);

        // A null result or PasswordChanged false ends in the 400 at the bottom. On success the
        // user is logged in again with DisplayName as the user name and the new password, to get
        // tokens issued after the change.
        if (data != null && data.PasswordChanged)
        {
            var loginResponse = await _authClient.Login(userProfile.DisplayName, model.NewPassword);
            var loginData = loginResponse?.AuthData;

            // Returns 400 here even though the password change itself already succeeded.
            if (loginData == null)
            {
                return BadRequest();
            }

            // Only the request's language is used here; with no fallback to the auth data, a null
            // stays null.
            var knownLanguage = model.KnownLanguage;

            var deviceId = Request.GetDeviceId();
            userProfile = await _userProfileInitializer.InitializeUserProfile(loginData, deviceId, knownLanguage);

            // Unlike the other responses, this one adds ClientName, HasPasswordSet and CreatedAt
            // and omits ExpiresIn, and no client version is reported on this path. SpecifyKind
            // only labels CreatedAt as UTC without shifting its value.
            return Ok(new UserProfileModel
            {
                UserId = userProfile.UserId,
                DisplayName = userProfile.DisplayName,
                AccessToken = loginData.AccessToken,
                RefreshToken = loginData.RefreshToken,
                TokenType = loginData.TokenType,
                ClientName = loginResponse.ClientId,
                ExpiresAt = loginData.ExpiresAt,
                HasPasswordSet = userProfile.HasPassword,
                CreatedAt = DateTime.SpecifyKind(userProfile.CreatedAt, DateTimeKind.Utc)
            });
        }

        return BadRequest();
    }

    [HttpPost("passwordless/verify")]
    [AllowAnonymous]
    public async Task<ActionResult<UserProfileModel>> VerifyPasswordless([FromBody] VerifyPasswordlessModel model)
    {
        using var ac = ActivityScope.Start("verify-passwordless");

        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        LoginResponse loginResponse = null;

        // An email plus an access code take priority over a magic link token. For example, an
        // email with an empty code and a token set falls through to the magic link check. When
        // neither the pair nor a token is present, loginResponse stays null.
        if (!string.IsNullOrEmpty(model.AccessCode) && !string.IsNullOrEmpty(model.Email))
        {
            loginResponse = await _authClient.VerifyPasswordlessCode(model.Email, model.AccessCode);
        }
        else if (!string.IsNullOrEmpty(model.MagicLinkToken))
        {
            loginResponse = await _authClient.VerifyMagicLink(model.MagicLinkToken);
        }

        // A failed verification and a request with no usable input both return 400 here, rather
        // than the 401 that login gives.
        if (loginResponse?.AuthData == null)
        {
            return BadRequest();
        }

        var knownLanguage = model.KnownLanguage ?? loginResponse.AuthData.KnownLanguage;

        var deviceId = Request.GetDeviceId();
        var userProfile = await _userProfileInitializer.InitializeUserProfile(
            loginResponse.AuthData, deviceId, knownLanguage, model.TimeZone);

        ReportClientVersion(loginResponse.AuthData.UserId, Request);

        return Ok(new UserProfileModel
        {
            UserId = userProfile.UserId.Value,
            DisplayName = userProfile.DisplayName,
            AccessToken = loginResponse.AuthData.AccessToken,
            RefreshToken = loginResponse.AuthData.RefreshToken,
            TokenType = loginResponse.AuthData.TokenType,
            ExpiresAt = loginResponse.AuthData.ExpiresAt,
            ExpiresIn = loginResponse.AuthData.ExpiresIn
        });
    }

    [HttpPost("passwordless/register")]
    [AllowAnonymous]
    public async Task<ActionResult<UserProfileModel>> RegisterPasswordless([FromBody] RegisterPasswordlessModel model)
    {
        using var ac = ActivityScope.Start("register-passwordless");

        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        // No password is sent, and TimeZone is kept back for the profile step, as in Register.
        var result = await _authClient.RegisterPasswordless(new PasswordlessRegisterRequest
        {
            Email              = model.Email,
            DisplayName        = model.DisplayName,
            MarketingAgreement = model.MarketingAgreement,
            KnownLanguage      = model.KnownLanguage,
        });

        if (!result.IsSuccessful)
        {
            // Only UserCreationNotAllowed maps to the invalidEmail flag; every other error,
            // including the UserExists case that Register maps to emailRegistered, returns 500
            // here.
            return result.Error switch
            {
                RegistrationError.UserCreationNotAllowed => BadRequest(new { invalidEmail = true }),
                _ => StatusCode(500),
            };
        }

        var authData = result.AuthData;
        var deviceId = Request.GetDeviceId();
        // Falls back to the language in the auth data when the request has none, which Register
        // does not do.
        var knownLanguage = model.KnownLanguage ?? authData.KnownLanguage;
        var userProfile = await _userProfileInitializer.InitializeUserProfile(authData, deviceId, knownLanguage, model.TimeZone);

        ReportClientVersion(authData.UserId, Request);

        return Ok(new UserProfileModel
        {
            UserId = userProfile.UserId.Value,
            DisplayName = userProfile.DisplayName,
            AccessToken = authData.AccessToken,
            RefreshToken = authData.RefreshToken,
            TokenType = authData.TokenType,
            ExpiresAt = authData.ExpiresAt,
            ExpiresIn = authData.ExpiresIn
        });
    }

    /// <summary>
    /// Reads the client platform and app version from the request and sends them with the user id.
    /// The report task is not awaited, so the HTTP response does not wait for it.
    /// </summary>
    private void ReportClientVersion(TaskManager.Common.Id<TaskManager.Domain.Users.User> userId, Microsoft.AspNetCore.Http.HttpRequest request)
    {
        var clientAppVersion = request.GetClientAppVersion();
        var platform         = request.GetClientPlatform();
        _clientAppReporter.ReportClientVersion(userId, platform, clientAppVersion).FireAndForget();
    }
}
