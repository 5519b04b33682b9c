/*
 * Reports the combined status of a job to anonymous callers on any API version. The job id is a
 * URL-safe Base64 string that decodes to comma-separated command ids. Those commands' statuses are
 * fetched and folded into a single job status.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Common.Extensions.String;
using TaskManager.EventSourcing.Commands;
#nullable enable

namespace TaskManager.Client.Api.Jobs
{
    [Route("jobs")]
    public class JobsController : ControllerBase
    {
        private ICheckCommandsStatus _commandsStatusChecker;

        public JobsController(ICheckCommandsStatus commandsStatusChecker)
        {
            _commandsStatusChecker = commandsStatusChecker;
        }

        [HttpGet("{jobId}")]
        [AllowAnonymous]
        [ApiVersionNeutral]
        public async Task<ActionResult> CheckJobStatus(string jobId)
        {
            var commandIds = jobId.FromBase64UrlSafeString(Encoding.UTF8).Split(",");
            if (!commandIds.Any())
            {
                return BadRequest($"Invalid job id");
            }
            
            // An empty result from the status checker gets the same 400 message as an empty id
            // list.
            var commands = await _commandsStatusChecker.CheckCommandStatus(commandIds);
            if (!commands.Any())
            {
                return BadRequest($"Invalid job id");
            }
            
            // Precedence: Completed only when every command completed, otherwise Failed if any
            // failed, otherwise Pending. Example: Completed and Failed give Failed; Completed and
            // Pending give Pending; two Completed give Completed.
            var status = JobStatus.Pending;
            if (commands.Any(x => x.Status == CommandStatus.Failed))
            {
                status = JobStatus.Failed;
            }
            if (commands.All(x => x.Status == CommandStatus.Completed))
            {
                status = JobStatus.Completed;
            }
            // The reply echoes the encoded job id as received and the status as its name, for
            // example "Pending".
            return Ok(new{
                id = jobId,
                status = status.ToString()
            });
        }

        public enum JobStatus
        {
            Pending,
            Completed,
            Failed
        }
    }
}
