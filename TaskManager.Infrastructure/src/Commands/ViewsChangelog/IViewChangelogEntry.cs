/*
 * A changelog entry that holds the command id and a ChangeReason string, such as Upsert or Delete.
 */
namespace TaskManager.Infrastructure.Commands.ViewsChangelog;

public interface IViewChangelogEntry
{
    long CommandId { get; set; }
    
    string ChangeReason { get; set; }
}
