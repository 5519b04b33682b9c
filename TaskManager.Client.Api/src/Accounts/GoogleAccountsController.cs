/*
 * Exposes Google sign-in in two forms on the same route. The GET form acts as a browser redirect
 * target and always answers with a redirect to a configured success or failure page. The POST form
 * serves API clients and answers with status codes and a token payload. Both use ConnectCore to
 * choose between registration and login, then run profile initialization and background
 * client-version reporting. Only the GET form sends an external-auth notification and turns every
 * exception into a failure redirect; in the POST form, exceptions propagate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.Users;
using TaskManager.Client.Api.Accounts.Model;
using TaskManager.Client.Api.Infrastructure;
using TaskManager.Client.Api.Profiles;
using TaskManager.Common;
using TaskManager.Common.Extensions.Task;
using TaskManager.Domain.Users;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Extensions.Logging;
using TaskManager.Infrastructure;
using TaskManager.Infrastructure.Accounts;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.Mvc;
using TaskManager.Infrastructure.Mvc.ClientInfo;
using TaskManager.Infrastructure.PushNotifications;
using TaskManager.Infrastructure.PushNotifications.ExternalAuthNotifications;
using ExternalAuthNotifications = TaskManager.Infrastructure.PushNotifications.ExternalAuthNotifications;

namespace TaskManager.Client.Api.Accounts;

[Route("accounts/google")]
public class GoogleAccountsController: ControllerBase
{
    private readonly IAuthClient _authClient;
    private readonly IInitializeUserProfile _userProfileInitializer;
    private readonly IConfigureGoogleLoginRedirects _redirectsConfiguration;
    private readonly IReportClientVersion _clientAppReporter;
    private readonly INotifyAboutCompletedExternalLogin _externalAuthNotifications;
    private readonly ILogger _logger;

    public GoogleAccountsController(
        IAuthClient authClient, 
        IInitializeUserProfile userProfileInitializer, 
        IConfigureGoogleLoginRedirects redirectsConfiguration, 
        INotifyAboutCompletedExternalLogin externalAuthNotifications, 
        ILoggerFactory loggerFactory, 
        IReportClientVersion clientAppReporter)
    {
        _authClient = authClient;
        _userProfileInitializer = userProfileInitializer;
        _redirectsConfiguration = redirectsConfiguration;
        _externalAuthNotifications = externalAuthNotifications;
        _clientAppReporter = clientAppReporter;
        // The logger category is the fixed name GoogleAccounts, not the controller's type name.
        _logger = loggerFactory.CreateLogger("GoogleAccounts");
    }

    [HttpGet]
    [Route("connect")]
    [AllowAnonymous] //uses authentication code as authorization
    [ApiVersionNeutral]
    public async Task<ActionResult> Connect_Get([FromQuery] ConnectGoogleAccountModel model)
    {
        using var activity = ActivityScope.Start("google-connect");
        try
        {
            if (string.IsNullOrWhiteSpace(model.KnownLanguage))
            {
                model.KnownLanguage = UserKnownLanguage.DefaultLanguage;
            }

            // Validation failures, such as no credential of any kind in the query, redirect with
            // the reason bad_request passed to string.Format with the configured failure URL,
            // instead of returning 400.
            if (!ModelState.IsValid)
            {
                return Redirect(string.Format(_redirectsConfiguration.ConnectionFailedUrl, "bad_request"));
            }

            var authData = await ConnectCore(model);
            if (authData == null)
            {
                return Redirect(string.Format(_redirectsConfiguration.ConnectionFailedUrl, "unauthorized"));
            }

            try
            {
                // The notification is sent before profile initialization. A failure to send it is
                // only logged as a warning and does not stop the login.
                await _externalAuthNotifications.ExternalAuthFinished(new ExternalAuthNotifications.ExternalAuthResult
                {
                    Provider = ExternalAuthNotifications.ExternalAuthResult.ExternalLoginProvider.Google,
                    NewAccountCreated = !authData.UserCreated
                });
            }
            catch (Exception exc)
            {
                _logger.LogWarning(exc, "Error sending signalR notification");
            }
            var deviceId = Request.GetDeviceId();
            await _userProfileInitializer.InitializeUserProfile(authData, deviceId, model.KnownLanguage, model.TimeZone);
            ReportClientVersion(authData.UserId, Request); //fire and forget

            return Redirect(_redirectsConfiguration.ConnectionSuccessfulUrl);
        }
        catch (Exception exc)
        {
            // Any exception from the auth client, CreateLoginParameters or profile initialization
            // ends here and becomes a redirect with reason internal_error.
            Log.UnableToCompleteConnectRequest(_logger, exc);
            return Redirect(string.Format(_redirectsConfiguration.ConnectionFailedUrl, "internal_error"));
        }
    }

    [HttpPost]
    [Route("connect")]
    [AllowAnonymous] //uses authentication code as authorization
    [ApiVersionNeutral]
    public async Task<ActionResult> Connect_Post(ConnectGoogleAccountModel model)
    {
        using var activity = ActivityScope.Start("google-connect");
        if (string.IsNullOrWhiteSpace(model.KnownLanguage))
        {
            model.KnownLanguage = UserKnownLanguage.DefaultLanguage;
        }
            
        // Unlike the GET form, invalid input yields a 400 carrying the model state errors.
        if (!ModelState.IsValid)
        {
            return BadRequest(ModelState);
        }

        var authData = await ConnectCore(model);
        if (authData == null)
        {
            return Unauthorized();
        }

        if (authData.AccessToken == null && authData.RegistrationCode != null) //user has to connect existing account
        {
            return Accepted(new { registrationCode = authData.RegistrationCode } );
        }

        var deviceId = Request.GetDeviceId();

        var userProfile = await _userProfileInitializer.InitializeUserProfile(authData, deviceId, model.KnownLanguage, model.TimeZone);
        ReportClientVersion(authData.UserId, Request); //fire and forget
        
        var profileModel = new ExternalUserProfileModel
        {
            UserId = userProfile.UserId.Value,
            DisplayName = userProfile.DisplayName,
            AccessToken = authData.AccessToken,
            RefreshToken = authData.RefreshToken,
            TokenType = authData.TokenType,
            ExpiresAt = authData.ExpiresAt,
            ExpiresIn = authData.ExpiresIn,
            IsNewUser = !authData.UserCreated
        };
        return Ok(profileModel);
    }

    /// <summary>
    /// Chooses the auth call by RegistrationCode alone. This check uses IsNullOrEmpty while the
    /// model's validation uses IsNullOrWhiteSpace. A whitespace-only code therefore passes
    /// validation only when another credential is present, and it then still takes the registration
    /// path.
    /// </summary>
    private Task<AuthData> ConnectCore(ConnectGoogleAccountModel model)
    {
        if (string.IsNullOrEmpty(model.RegistrationCode))
        {
            var loginParameters = CreateLoginParameters(model);
            return _authClient.LoginWithGoogle(loginParameters);
        }
        else
        {
            return _authClient.RegisterWithGoogle(model.RegistrationCode, model.KnownLanguage);
        }
    }

    /// <summary>
    /// Picks the first non-blank credential in the order Code, AccessToken, IdToken; for example, a
    /// request with both AccessToken and IdToken logs in with the access token. A valid model with
    /// no registration code has at least one of these three non-blank, so neither action reaches
    /// the throw after passing its ModelState check.
    /// </summary>
    private ExternalLoginParameters CreateLoginParameters(ConnectGoogleAccountModel model)
    {
        if (!string.IsNullOrWhiteSpace(model.Code))
        {
            return ExternalLoginParameters.GoogleWithCode(model.Code, model.KnownLanguage);
        }
        else if (!string.IsNullOrWhiteSpace(model.AccessToken))
        {
            return ExternalLoginParameters.GoogleWithAccessToken(model.AccessToken, model.KnownLanguage);
        }
        else if (!string.IsNullOrWhiteSpace(model.IdToken))
        {
            return ExternalLoginParameters.GoogleWithIdToken(model.IdToken, model.KnownLanguage);
        }
        else throw new InvalidOperationException("Unsupported login parameters combination");
    }

    /// <summary>
    /// Same background reporting as in the Apple flow: not awaited, with no cancellation.
    /// </summary>
    private void ReportClientVersion(Id<User> userId, HttpRequest request)
    {
        var appVersion = request.GetClientAppVersion();
        var platform = request.GetClientPlatform();
        _clientAppReporter
            .ReportClientVersion(userId, platform, appVersion, CancellationToken.None)
            .FireAndForget();
    }

    /// <summary>
    /// LoggerMessage.Define builds the logging delegate once and keeps it in a static field, so
    /// each call only invokes it, at Error level with event id 0.
    /// </summary>
    private static class Log
    {
        public static void UnableToCompleteConnectRequest(ILogger logger, Exception exc)
        {
            UnableToCompleteConnectRequestMessage(logger, exc);
        }

        private static readonly Action<ILogger, Exception> UnableToCompleteConnectRequestMessage =
            LoggerMessage.Define(LogLevel.Error, new EventId(0, nameof(UnableToCompleteConnectRequest)), "Unable to complete connect request");
    }
}
