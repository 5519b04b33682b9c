/*
 * Collects the subcategories found for one issue; the list starts empty so rows can be appended at
 * once.
 */
namespace TaskManager.ReadModel.Inbox;

public class InboxMigrationData
{
    public InboxMigrationData() => Subcategories = new List<string>();
    public string IssueId { get; set; }
    public List<string> Subcategories { get; set; }
}
