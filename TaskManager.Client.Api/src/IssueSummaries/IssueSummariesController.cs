/*
 * Turns HTTP requests about issue summaries into commands sent through the command dispatcher.
 * Removing and editing take the acting user from the base controller's UserId. Requesting a
 * summary first generates a new id. It then dispatches the client's input, with the optional issue
 * fields mapped into domain parameters. It replies at once with a placeholder carrying that id.
 * Removal has two routes: one names only the summary, the other also names the issue it is
 * attached to.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Client.Api.IssueSummaries.Models;
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueSummaries;
using TaskManager.Application.IssueSummaries;
using TaskManager.ReadModel.IssueSummaries;
using IssueSummary = TaskManager.Domain.IssueSummaries.IssueSummary;
using IssueSummaryStatus = TaskManager.ReadModel.IssueSummaries.IssueSummaryStatus;

namespace TaskManager.Client.Api.IssueSummaries
{
    public class IssueSummariesController : UserSpecificController
    {
        /// <summary>
        /// Source of fresh summary ids. It is called once per request, before the command is built,
        /// so the id in the reply is the same one the command carries.
        /// </summary>
        private readonly IGenerateIssueSummaryId _summaryIds;
        private readonly TaskManager.EventSourcing.Commands.IDispatchCommand _commands;

        public IssueSummariesController(IGenerateIssueSummaryId summaryIds, TaskManager.EventSourcing.Commands.IDispatchCommand commands)
        {
            _summaryIds = summaryIds;
            _commands = commands;
        }

        [HttpPost("issues/summaries")]
        public async Task<ActionResult> RequestIssueSummary(RequestIssueSummaryModel model)
        {
            // An invalid body gets a 400 with the validation errors before any id is generated or
            // any command is dispatched.
            if (ModelState.IsValid is false)
            {
                return BadRequest(ModelState);
            }
            
            var summaryId = _summaryIds.GenerateNext();

            // The send is awaited before replying, so an exception thrown while dispatching fails
            // the request instead of producing a Processing reply.
            await _commands.SendAsync<RequestIssueSummary>(new RequestIssueSummary
            {
                SummaryId = summaryId,
                Input = model.Input,
                IssueParameters = Map(model.IssueParameters),
            });
            
            // The reply is built locally as Processing with no content; the client polls or waits for
            // the real summary under this id.
            return Ok(new TaskManager.ReadModel.IssueSummaries.IssueSummary{SummaryId = summaryId, Content = null, Status = IssueSummaryStatus.Processing});
        }

        [HttpDelete("issues/summaries/{summaryId}")]
        public async Task RemoveIssueSummary(Id<IssueSummary> summaryId)
        {
            await _commands.SendAsync(new RemoveIssueSummary
            {
                SummaryId = summaryId,
                EditorId = UserId
            });
        }
        
        [HttpDelete("issues/{issueId}/summaries/{summaryId}")]
        public async Task RemoveAttachedIssueSummary(Id<Issue> issueId,Id<IssueSummary> summaryId)
        {
            await _commands.SendAsync(new TaskManager.Application.IssueSummaries.RemoveAttachedIssueSummary
            {
                IssueId = issueId,
                SummaryId = summaryId,
                EditorId = UserId
            });
        }

        [HttpPut("issues/summaries/{summaryId}")]
        public async Task EditIssueSummary(Id<IssueSummary> summaryId, EditSummaryModel model)
        {
            await _commands.SendAsync(new EditIssueSummary
            {
                SummaryId = summaryId,
                EditorId = UserId,
                Text = model.Text
            });
        }

        /// <summary>
        /// Copies the five optional issue fields one to one into domain IssueParameters. A null
        /// input yields null, so the command carries no issue parameters. Example: a body with only
        /// Title "Pay rent" yields parameters with that title and the other four fields null.
        /// </summary>
        private IssueParameters? Map(RequestIssueSummaryModel.ExistingIssueParameters? parameters)
        {
            if (parameters is null)
            {
                return null;
            }

            return new IssueParameters
            {
                Title = parameters.Title,
                AssigneeName = parameters.AssigneeName,
                ProjectName = parameters.ProjectName,
                DueDate = parameters.DueDate,
                Reminder = parameters.Reminder
            };
        }
    }
}
