/*
 * Serves the current user's inbox over HTTP. Each action sends a query object to the read model
 * and returns the result as the response body.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.ReadModel.Inbox.Dto;
using TaskManager.ReadModel.Inbox.Queries;
using TaskManager.Common.ReadModel;

namespace TaskManager.Client.Api.Inbox
{
    [Route("inbox")]
    public class InboxController : UserSpecificController
    {
        private readonly IReadModel _readModel;

        public InboxController(IReadModel readModel)
        {
            _readModel = readModel;
        }

        [HttpGet]
        public async Task<ActionResult> Get()
        {
            var inboxItems = await _readModel.Query(new InboxQuery((string)UserId));
            return Ok(inboxItems);
        }

        [HttpGet("items/unread/count")]
        public async Task<ActionResult<int>> GetInboxItemsWithUnreadActivityCount()
        {
            // The count is wrapped in an anonymous object, so the body is a JSON object with a
            // single value property rather than a bare number.
            var count = await _readModel.Query(new GetInboxItemsWithUnreadActivityCount());
            return Ok(new { value = count });
        }
    }
}
