using TaskManager.Common;

namespace TaskManager.Domain.IssueSummaries;

/// <summary>
/// Gives the id of an new IssueSummary; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateIssueSummaryId : IGenerateEntityIdentifier
{
    public Id<IssueSummary> GenerateNext();
}
