/*
 * Title capped at 250 characters, the same limit as issue creation; null is accepted.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Issues.Models;

public class EditIssueTitleModel
{
    [MaxLength(250)]
    public string? Title { get; set; }
}
