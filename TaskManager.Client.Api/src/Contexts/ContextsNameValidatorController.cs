/*
 * Answers POST contexts/validate/name/isUnique by awaiting the IsContextNameUnique query. It
 * returns Ok with an object whose single field is result. When ContextId is absent the query
 * receives null; otherwise the id is cast to string.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api.Contexts.Model;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Contexts;

namespace TaskManager.Client.Api.Contexts
{
    [Route("contexts/validate/name")]
    public class ContextsNameValidatorController : UserSpecificController
    {
        private readonly IReadModel _readModel;

        public ContextsNameValidatorController(IReadModel readModel)
        {
            _readModel = readModel;
        }

        [HttpPost("isUnique")]
        public async Task<ActionResult> Item(ContextNameValidationModel model)
        {
            var result = await _readModel.Query(new IsContextNameUnique(model.Name, model.ContextId.HasValue ? (string)model.ContextId.Value : null));
            return Ok(new { result });
        }
    }
}
