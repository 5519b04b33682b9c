/*
 * Derives the pings id of an issue from the issue id alone.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.IssuePings;

public interface IGenerateIssuePingsId : IGenerateEntityIdentifier
{
    public Id<IssuePings> GenerateForIssue(Id<Issue> issueId);
}
