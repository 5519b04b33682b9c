/*
 * Names the issue to move by its typed issue id.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Client.Api.Issues.Models;

public class MoveIssueToListModel
{
    public Id<Issue> Id { get; set; }
}
