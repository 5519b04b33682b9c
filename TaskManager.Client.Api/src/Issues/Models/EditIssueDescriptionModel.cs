/*
 * Description text capped at 4000 characters by model validation; null is accepted.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Issues.Models;

public class EditIssueDescriptionModel
{
    [MaxLength(4000)]
    public string? Description { get; set; }
}
