/*
 * Exposes HTTP endpoints under "contexts" that turn each request into a domain command and hand it
 * to the command dispatcher. Each command is stamped with the calling user's UserId from the base
 * controller. Create and SetName first run every registered validator for their command type and
 * then dispatch, while the other actions dispatch directly. Create allocates the context id itself
 * before building the command, so the same id can be returned to the client in the Created
 * response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Contexts;
using TaskManager.Client.Api.Contexts.Model;
using TaskManager.Common;
using TaskManager.Domain.Contexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Contexts
{
    [Route("contexts")]
    public class ContextController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;
        private readonly IGenerateContextId _idGenerator;
        /// <summary>
        /// Injected as a collection, so any number of validators can be registered, including none;
        /// each one runs in turn before the command is dispatched.
        /// </summary>
        private readonly IEnumerable<IValidateCommand<CreateContextV2>> _createContextValidator;
        private readonly IEnumerable<IValidateCommand<SetContextName>> _setContextNameValidator;

        public ContextController(
            IDispatchCommand commands,
            IGenerateContextId idGenerator,
            IEnumerable<IValidateCommand<CreateContextV2>> createContextValidator,
            IEnumerable<IValidateCommand<SetContextName>> setContextNameValidator)
        {
            _commands = commands;
            _idGenerator = idGenerator;
            _createContextValidator = createContextValidator;
            _setContextNameValidator = setContextNameValidator;
        }

        [HttpPost]
        public async Task<ActionResult> Create(CreateContextModel model)
        {
            // Data-annotation failures on the model end the request with 400, carrying the
            // ModelState errors, before an id is generated or a command is sent.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            // The id is generated here rather than by a handler, so one value goes into the
            // command, the Location path and the response body.
            var contextId = _idGenerator.GenerateNext();

            var command = new CreateContextV2
            {
                Id = contextId,
                Name = model.Name,
                OwnerUserId = UserId,
                Color = model.Color
            };

            // Validators run in enumeration order. Any result of Validate is not inspected, so a
            // validator can only keep the command from being sent by throwing.
            foreach (var validator in _createContextValidator)
            {
                validator.Validate(command);
            }

            await _commands.SendAsync(command);

            // Returns 201 with the relative location "contexts/{id}" and a body holding the id as
            // a string.
            return Created(
                $"contexts/{contextId}",
                new { Id = contextId.ToString() });
        }

        /// <summary>
        /// ModelState is not checked here, so only the registered validators gate the command;
        /// success returns no body.
        /// </summary>
        [HttpPut("{contextId}/name")]
        public async Task SetName(Id<Context> contextId, SetContextNameModel model)
        {
            var command = new SetContextName()
            {
                ContextId = contextId,
                EditorId = UserId,
                Name = model.Name
            };

            foreach (var validator in _setContextNameValidator)
            {
                validator.Validate(command);
            }

            await _commands.SendAsync(command);
        }

        /// <summary>
        /// Sends its command without a ModelState check or any validators.
        /// </summary>
        [System.Obsolete]
        [HttpPut("{contextId}/presetNum")]
        public async Task SetPresetNum(Id<Context> contextId, SetPresetNumModel model)
        {
            await _commands.SendAsync(new SetContextPresetNum
            {
                ContextId = contextId,
                EditorId = UserId,
                PresetNum = model.PresetNum
            });
        }

        [HttpPut("{contextId}/color")]
        public async Task<ActionResult> SetColor(Id<Context> contextId, SetColorModel model)
        {
            // Invalid color input returns 400 with the ModelState errors, and nothing is
            // dispatched.
            if (!ModelState.IsValid)
            {
                return BadRequest(ModelState);
            }

            await _commands.SendAsync(new SetContextColor
            {
                ContextId = contextId,
                EditorId = UserId,
                Color = model.Color
            });

            return Ok();
        }

        [HttpDelete("{contextId}")]
        public async Task DeleteContext(Id<Context> contextId)
        {
            // The delete command carries only the context id and the editor, and no validators
            // run.
            await _commands.SendAsync(new DeleteContext
            {
                ContextId = contextId,
                EditorId = UserId
            });
        }
    }
}
