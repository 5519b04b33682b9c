/*
 * Anonymous, version-neutral health probe: GET health/check answers 503 until the user profiles
 * service reports that it is initialized, and 200 with no body after that.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application;

namespace TaskManager.Client.Api.HealthCheck
{
    [ApiVersionNeutral]
    [Route("health")]
    [AllowAnonymous]
    public class HealthCheckController : ControllerBase
    {
        private readonly IUserProfilesService _profiles;

        public HealthCheckController(IUserProfilesService profiles)
        {
            _profiles = profiles;
        }

        [HttpGet("check")]
        public IActionResult Check()
        {
            if (!_profiles.IsInitialized())
            {
                return StatusCode(503);
            }

            return Ok();
        }
    }
}
