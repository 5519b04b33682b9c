/*
 * Turns HTTP requests on an issue's checklist into commands sent through the dispatcher: add one
 * or many items, delete, retitle, check, uncheck and reorder. New item ids are generated in the
 * controller before the add command is sent, so they can be returned in the response. Most edit
 * routes are registered twice, with and without an "items" segment, and both reach the same
 * action. Every command carries the issue id from the route and the caller's id from the request
 * as editor. Validation failures return 400 before anything is dispatched, and the edit actions
 * answer 202 Accepted.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Issues.Checklists;
using TaskManager.Client.Api.Issues.Models;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Checklists;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;

namespace TaskManager.Client.Api.Issues
{
    [Route("issues/{issueId}/checklist")]
    public class IssueChecklistController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;
        /// <summary>
        /// Supplies one id per GenerateNext call, and each id is used for one AddChecklistItem
        /// command.
        /// </summary>
        private readonly IGenerateChecklistItemId _checklistItemIds;

        public IssueChecklistController(IDispatchCommand commands, IGenerateChecklistItemId checklistItemIds)
        {
            _commands = commands;
            _checklistItemIds = checklistItemIds;
        }

        [HttpPost]
        public async Task<ActionResult> AddNewChecklistItem(Id<Issue> issueId, IssueChecklistItemModel model)
        {
            // Only null or empty titles are rejected, so a title of spaces passes.
            if (string.IsNullOrEmpty(model.Title))
            {
                ModelState.AddModelError(nameof(model.Title), "Cannot be empty");
                return BadRequest(ModelState);
            }

            // Generated here rather than downstream so the Created response can include it right
            // away.
            var checklistItemId = _checklistItemIds.GenerateNext();

            await _commands.SendAsync(new AddChecklistItem
                                      {
                                          Id = checklistItemId,
                                          IssueId = issueId,
                                          Title = model.Title,
                                          EditorId = Request.GetUserId()
                                      });

            // The location is a relative path built from the route values, and the body returns
            // the new id as a string.
            return Created($"issues/{issueId}/checklist/{checklistItemId}", new
                                                                            {
                                                                                Id = checklistItemId.ToString()
                                                                            });
        }

        [HttpPost("items")]
        public async Task<ActionResult> AddNewChecklistItems(Id<Issue> issueId, IssueChecklistItemsModel model)
        {
            // All titles are checked before any command is sent. One empty title rejects the whole
            // batch and nothing is added. An empty item list passes and returns an empty Ids
            // array.
            if (model.Items.Any(x => string.IsNullOrEmpty(x.Title)))
            {
                ModelState.AddModelError(nameof(IssueChecklistItemModel.Title), "Cannot be empty");
                return BadRequest(ModelState);
            }

            // Ids are collected in the same order as the request's items, so the client can match
            // them by position.
            var ids = new List<Id<ChecklistItem>>();

            // Items are sent one at a time and each send is awaited. If a send fails partway, the
            // items already sent stay added, but no ids are returned for them.
            foreach (var item in model.Items)
            {
                var checklistItemId = _checklistItemIds.GenerateNext();

                await _commands.SendAsync(new AddChecklistItem
                                          {
                                              Id = checklistItemId,
                                              IssueId = issueId,
                                              Title = item.Title,
                                              EditorId = Request.GetUserId()
                                          });

                ids.Add(checklistItemId);
            }

            return Ok(new { Ids = ids });
        }

        /// <summary>
        /// Both route forms reach this action. The delete is dispatched without checking that the
        /// item exists.
        /// </summary>
        [HttpDelete("{id}")]
        [HttpDelete("items/{id}")]
        public async Task<ActionResult> DeleteChecklistItem(Id<Issue> issueId, Id<ChecklistItem> id)
        {
            await _commands.SendAsync(new DeleteChecklistItem
                                      {
                                          Id = id,
                                          IssueId = issueId,
                                          EditorId = Request.GetUserId()
                                      });

            return Accepted();
        }

        [HttpPut("{id}/title")]
        [HttpPut("items/{id}/title")]
        public async Task<ActionResult> EditItemTitle(Id<Issue> issueId, Id<ChecklistItem> id, IssueChecklistItemModel model)
        {
            // The same null-or-empty rule as when adding an item.
            if (string.IsNullOrEmpty(model.Title))
            {
                ModelState.AddModelError(nameof(model.Title), "Cannot be empty");
                return BadRequest(ModelState);
            }

            await _commands.SendAsync(new ChangeChecklistItemTitle
                                      {
                                          Id = id,
                                          IssueId = issueId,
                                          Title = model.Title,
                                          EditorId = Request.GetUserId()
                                      });

            return Accepted();
        }

        [HttpPut("{id}/check")]
        [HttpPut("items/{id}/check")]
        public async Task<ActionResult> CheckItem(Id<Issue> issueId, Id<ChecklistItem> id)
        {
            await _commands.SendAsync(new CheckChecklistItem
                                      {
                                          Id = id,
                                          IssueId = issueId,
                                          EditorId = Request.GetUserId()
                                      });

            return Accepted();
        }

        [HttpPut("{id}/uncheck")]
        [HttpPut("items/{id}/uncheck")]
        public async Task<ActionResult> UncheckItem(Id<Issue> issueId, Id<ChecklistItem> id)
        {
            await _commands.SendAsync(new UncheckChecklistItem
                                      {
                                          Id = id,
                                          IssueId = issueId,
                                          EditorId = Request.GetUserId()
                                      });

            return Accepted();
        }

        [HttpPut("items/reorder")]
        public async Task<ActionResult> ReorderItems(Id<Issue> issueId, IssueChecklistModel model)
        {
            // The `is not true` test catches both cases. A null Items gives a null result from
            // `?.Any()`, and an empty list gives false, so each returns 400.
            if (model.Items?.Any() is not true)
            {
                ModelState.AddModelError(nameof(model.Items), "Cannot be empty");
                return BadRequest(ModelState);
            }

            // Only each item's id and sort order are sent on, mapped to the application-layer
            // checklist item type.
            await _commands.SendAsync(new ReorderChecklistItems
                                      {
                                          IssueId = issueId,
                                          EditorId = Request.GetUserId(),
                                          ChecklistItems = model.Items.Select(x => new TaskManager.Application.Issues.IssueChecklistItem
                                                                                   {
                                                                                       Id = x.Id,
                                                                                       SortOrder = x.SortOrder
                                                                                   }).ToList()
                                      });

            return Accepted();
        }
    }
}
