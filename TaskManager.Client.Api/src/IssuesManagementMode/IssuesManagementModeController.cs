/*
 * Reads and sets the current user's issues-management mode. Get queries the read model for the
 * user's settings and returns them, or 404 when there are none. The PUT binds the mode as the
 * read-model enum and translates it into the domain enum. It then dispatches that as a command and
 * answers 202 Accepted.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using TaskManager.Client.Api.IssuesManagementMode.Model;
using TaskManager.EventSourcing.Commands;
using Microsoft.AspNetCore.Http;
using TaskManager.Domain.Users;
using TaskManager.Identity;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Application.IssuesManagementModes;
using TaskManager.ReadModel.IssuesManagementModes;
using TaskManager.ReadModel.IssuesManagementModes.Dto;

#nullable enable
namespace TaskManager.Client.Api.IssuesManagementMode
{
    [Route("issues-management-mode")]
    public class IssuesManagementModeController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;
        private readonly IReadModel _readModel;

        public IssuesManagementModeController(IDispatchCommand commands, IReadModel readModel)
        {
            _commands = commands;
            _readModel = readModel;
        }

        [HttpGet]
        public async Task<IActionResult> Get()
        {
            var settings = await _readModel.Query(new IssuesManagementModeQuery(Request.GetUserId()));
            // A user with no stored settings gets 404 rather than a default mode.
            if (settings is null)
            {
                return NotFound();
            }
            
            return Ok(settings);
        }
        
        
        [HttpPut]
        public async Task<ActionResult> SetManagementMode(ManagementModeModel model)
        {
            // Map runs while the command object is being built, so an unknown mode throws before
            // anything is sent.
            await _commands.SendAsync(new SetIssuesManagementMode
            {
                UserId = Request.GetUserId(),
                ManagementMode = Map(model.Mode)
            });
            return Accepted();
        }

        /// <summary>
        /// The request carries the read model's enum, which is turned into the domain enum here. A
        /// value outside the two named ones throws, which the framework turns into a server
        /// error.
        /// </summary>
        private Domain.IssuesManagementModes.ManagementMode Map(ReadModel.IssuesManagementModes.ManagementMode mode)
        {
            // Example: a body with "Advanced" maps to the domain Advanced; only the two named
            // members have an arm before the throwing default.
            return mode switch
            {
                ReadModel.IssuesManagementModes.ManagementMode.Advanced => Domain.IssuesManagementModes.ManagementMode.Advanced,
                ReadModel.IssuesManagementModes.ManagementMode.Simple => Domain.IssuesManagementModes.ManagementMode.Simple,
                _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null)
            };
        }
    }
}
