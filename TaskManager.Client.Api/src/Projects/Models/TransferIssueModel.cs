/*
 * Positional record holding an issue id plus source and target project ids for a transfer request.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;

namespace TaskManager.Client.Api.Projects.Models;

public record TransferIssueModel(Id<Issue> IssueId, Id<Project> FromProjectId, Id<Project> ToProjectId);
