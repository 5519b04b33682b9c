using TaskManager.Common;

namespace TaskManager.Domain.Issues.Checklists;

/// <summary>
/// Gives the id of a new ChecklistItem; callers ask for the next one and use it as is.
/// </summary>
public interface IGenerateChecklistItemId : IGenerateEntityIdentifier
{
    public Id<ChecklistItem> GenerateNext();
}
