/*
 * Request body with the due date to set; it has the same shape as ChangeIssueDueDateModel.
 */
namespace TaskManager.Client.Api.Issues.Models;

public class SetIssueDueDateModel
{
    public DateTime DueDate { get; set; }
}
