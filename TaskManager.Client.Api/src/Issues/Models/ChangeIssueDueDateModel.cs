/*
 * Request body with the new due date; an omitted value stays at default(DateTime).
 */
namespace TaskManager.Client.Api.Issues.Models;

public class ChangeIssueDueDateModel
{
    public DateTime DueDate { get; set; }
}
