/*
 * Serves the current user's contexts at GET contexts, filtered by the controller's UserId. Serves
 * a single context list item at GET contexts/{id}, looked up by id alone. Each action wraps the
 * read-model query's return value in Ok.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Contexts;
using TaskManager.ReadModel.Contexts;

namespace TaskManager.Client.Api.Contexts
{
    [Route("contexts")]
    public class ContextsListController : UserSpecificController
    {
        private readonly IReadModel _readModel;

        public ContextsListController(IReadModel readModel)
        {
            _readModel = readModel;
        }

        [HttpGet]
        public ActionResult List()
        {
            return Ok(_readModel.Query(new ContextsListQuery(this.UserId)));
        }

        [HttpGet("{id}")]
        public ActionResult Item(Id<Context> id)
        {
            return Ok(_readModel.Query(new GetContextListItemByIdQuery(id)));
        }
    }
}
