/*
 * Immutable record holding an assignee's user id and display name, both as optional strings.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Client.Api.Issues.Models;

public record AssigneeModel
{
    public string? UserId { get; init; }
    public string? DisplayName { get; init; }
}
