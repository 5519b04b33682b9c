/*
 * Request body giving the time until which the engagement prompt is snoozed.
 */
using System;

namespace TaskManager.Client.Api.UserEngagement.Models;

public class UserEngagementPromptSnoozeModel
{
    public DateTime SnoozeUntil { get; set; }
}
