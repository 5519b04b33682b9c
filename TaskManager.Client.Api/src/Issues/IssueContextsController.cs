/*
 * Attaches or detaches a context on an issue by sending AttachContext or DetachContext through the
 * command dispatcher. The caller's UserId is the editor and the context id comes from the route.
 * PUT attaches and DELETE detaches, and neither returns a body.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Client.Api.Issues
{
    [Route("issues/{issueId}/contexts")]
    public class IssueContextsController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;

        public IssueContextsController(IDispatchCommand commands)
        {
            _commands = commands;
        }

        [HttpPut("{contextId}")]
        public async Task Attach(Id<Issue> issueId, Id<Context> contextId)
        {
            // There is no read-model check here. The response is an empty success once the
            // dispatcher's send completes.
            await _commands.SendAsync(new AttachContext
                                      {
                                          IssueId = issueId,
                                          EditorId = UserId,
                                          ContextId = contextId
                                      });
        }

        [HttpDelete("{contextId}")]
        public async Task Detach(Id<Issue> issueId, Id<Context> contextId)
        {
            await _commands.SendAsync(new DetachContext
                                      {
                                          IssueId = issueId,
                                          EditorId = UserId,
                                          ContextId = contextId
                                      });
        }
    }
}
