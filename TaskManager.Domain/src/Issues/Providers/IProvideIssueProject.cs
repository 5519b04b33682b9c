/*
 * Exposes the id of the project an issue belongs to, if any.
 */
using TaskManager.Common;
using TaskManager.Domain.Projects;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueProject
{
    Id<Project>? ProjectId { get; }
}
