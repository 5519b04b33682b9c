using TaskManager.Common;

namespace TaskManager.Domain.Issues;

/// <summary>
/// Gives the id of an new Issue; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateIssueId : IGenerateEntityIdentifier
{
    public Id<Issue> GenerateNext();
}
