/*
 * Any issue view that exposes its id and creator id, both settable.
 */
namespace TaskManager.ReadModel.Issues.Views;

public interface IIssueWithCreatorIdView
{
    string Id { get; set; }
    string CreatorId { get; set; }
}
