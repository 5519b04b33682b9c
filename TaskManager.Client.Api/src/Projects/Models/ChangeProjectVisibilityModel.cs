/*
 * Carries the project id used by the hide and mark-visible actions, marked Required for model
 * validation.
 */
using System.ComponentModel.DataAnnotations;
using TaskManager.Common;
using TaskManager.Domain.Projects;

namespace TaskManager.Client.Api.Projects.Models;

public class ChangeProjectVisibilityModel
{
    [Required]
    public Id<Project> Id { get; set; }
}
