/*
 * Returns the injected current user profile over HTTP and lets a client switch the current
 * profile. Both GET actions use the same guard, answering 401 when the profile is null or its user
 * id is unspecified. They differ in that the full variant also returns token, client and expiry
 * fields. PUT looks the requested user id up among all stored profiles and makes that profile
 * current only if it is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application;
using TaskManager.Common;

namespace TaskManager.Client.Api.Profiles;

[Route("profiles")]
public class ProfilesController : UserSpecificController
{
    private readonly IUserProfilesService _profilesService;
    private readonly UserProfile _profile;

    public ProfilesController(IUserProfilesService profilesService, UserProfile profile)
    {
        _profilesService = profilesService;
        _profile = profile;
    }

    [HttpGet("current")]
    public ActionResult<IEnumerable<UserProfileModel>> GetCurrentProfile()
    {
        var user = _profile;
        // The guard must run before any field is read, because a null profile would otherwise
        // throw on user.UserId below.
        if (user is null || Id.IsUnspecified(user.UserId))
        {
            return Unauthorized();
        }

        // The short view omits tokens, client name and expiry; ExpiresIn is set in neither action,
        // so it serialises as 0.
        return Ok(new UserProfileModel
        {
            UserId = user.UserId.Value,
            DisplayName = user.DisplayName,
            HasPasswordSet = user.HasPassword,
            // mark DateTime as UTC because all dates in DB are saved as UTC
            CreatedAt = DateTime.SpecifyKind(user.CreatedAt, DateTimeKind.Utc),
        });
    }

    [HttpGet("current/full")]
    public ActionResult<IEnumerable<UserProfileModel>> GetFullCurrentProfile()
    {
        var user = _profile;
        if (user is null || Id.IsUnspecified(user.UserId))
        {
            return Unauthorized();
        }

        // Unlike CreatedAt, ExpiresAt is copied as is, without SpecifyKind, so it keeps whatever
        // DateTimeKind the profile holds.
        return Ok(new UserProfileModel
        {
            UserId = user.UserId.Value,
            DisplayName = user.DisplayName,
            AccessToken = user.AccessToken,
            RefreshToken = user.RefreshToken,
            TokenType = user.TokenType,
            ClientName = user.ClientName,
            ExpiresAt = user.ExpiresAt,
            HasPasswordSet = user.HasPassword,
            // mark DateTime as UTC because all dates in DB are saved as UTC
            CreatedAt = DateTime.SpecifyKind(user.CreatedAt, DateTimeKind.Utc)
        });
    }

    [HttpPut("current")]
    public void SetCurrentProfile(UserProfileModel model)
    {
        var userProfileId = model.UserId;
        // FirstOrDefault takes the first profile with that UserId. An unknown id is ignored, and
        // the void action still ends with an empty success response.
        var profile = _profilesService.GetAll().FirstOrDefault(x => x.UserId == userProfileId);
        if (profile is not null)
        {
            _profilesService.SetAsCurrent(profile);
        }
    }
}
