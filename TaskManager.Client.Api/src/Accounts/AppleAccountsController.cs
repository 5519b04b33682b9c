/*
 * Handles the Apple sign-in endpoint. It either redeems a registration code or logs in with an
 * Apple authorization code through the auth client, then initializes the local user profile and
 * returns tokens. A null auth result becomes 401. An auth result that carries only a registration
 * code becomes 202, so the client can send that code in a second call. Profile initialization must
 * finish before the response is built, because the returned user id and display name come from the
 * profile it yields.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Application.Issues;
using TaskManager.Application.Users;
using TaskManager.Client.Api.Accounts.Model;
using TaskManager.Client.Api.Infrastructure;
using TaskManager.Client.Api.Profiles;
using TaskManager.Common;
using TaskManager.Common.Extensions.Task;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.Extensions.Diagnostics.Tracing;
using TaskManager.Infrastructure;
using TaskManager.Infrastructure.Accounts;
using TaskManager.Infrastructure.Auth;
using TaskManager.Infrastructure.DI;
using TaskManager.Infrastructure.Mvc;
using TaskManager.Infrastructure.Mvc.ClientInfo;
using TaskManager.Infrastructure.PushNotifications;
using TaskManager.Infrastructure.PushNotifications.ExternalAuthNotifications;
using TaskManager.Infrastructure.Users;

namespace TaskManager.Client.Api.Accounts;

[Route("accounts/apple")]
public class AppleAccountsController: ControllerBase
{
    private readonly IAuthClient _authClient;
    private readonly IInitializeUserProfile _userProfileInitializer;
    private readonly IReportClientVersion _clientAppReporter;

    public AppleAccountsController(
        IAuthClient authClient, 
        IInitializeUserProfile userProfileInitializer, 
        IReportClientVersion clientAppReporter)
    {
        _authClient = authClient;
        _userProfileInitializer = userProfileInitializer;
        _clientAppReporter = clientAppReporter;
    }

    [HttpPost]
    [Route("connect")]
    [AllowAnonymous] //uses authentication code as authorization
    [ApiVersionNeutral]
    public async Task<ActionResult> Connect(ConnectAppleAccountModel model)
    {
        // The scope is disposed when the method returns, so it covers the whole connect flow,
        // including profile initialization.
        using var activity = ActivityScope.Start("apple-connect");

        // A blank or whitespace-only language is replaced before either auth call, so registration
        // and profile initialization both receive the same non-empty value.
        if (string.IsNullOrWhiteSpace(model.KnownLanguage))
        {
            model.KnownLanguage = UserKnownLanguage.DefaultLanguage;
        }

        AuthData authData;
        // A non-blank RegistrationCode takes priority: a request that also carries Code still goes
        // down the registration path.
        if (model.RegistrationCodeProvided)
        {
            authData = await _authClient.RegisterWithApple(model.RegistrationCode, model.KnownLanguage);
        }
        else
        {
            var loginParameters = ExternalLoginParameters.AppleWithCode(model.Code, model.Name, model.KnownLanguage, model.AppleClientId);
            authData = await _authClient.LoginWithApple(loginParameters);
        }

        if (authData == null)
        {
            return Unauthorized();
        }

        if (authData.AccessToken == null && authData.RegistrationCode != null) //user has to connect existing account
        {
            return Accepted(new {registrationCode = authData.RegistrationCode});
        }
            
        // The device id is passed on so the initializer can record this device as logged on for
        // the user.
        var deviceId = Request.GetDeviceId();
        var userProfile = await _userProfileInitializer.InitializeUserProfile(authData, deviceId, model.KnownLanguage, model.TimeZone);
        ReportClientVersion(authData.UserId, Request); //fire and forget
            
        // IsNewUser is the negation of authData.UserCreated; the initializer runs full own-user
        // initialization under the same condition, when UserCreated is false.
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
    /// Reads version and platform from the request and starts the report without awaiting it and
    /// with no cancellation, so the response does not wait for it.
    /// </summary>
    private void ReportClientVersion(Id<User> userId, HttpRequest request)
    {
        var appVersion = request.GetClientAppVersion();
        var platform = request.GetClientPlatform();
        _clientAppReporter
            .ReportClientVersion(userId, platform, appVersion, CancellationToken.None)
            .FireAndForget();
    }
}
