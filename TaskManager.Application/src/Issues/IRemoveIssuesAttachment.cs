/*
 * Declares asynchronous removal of one attachment, by numeric id, from a user's issue.
 */
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Issues;
public interface IRemoveIssuesAttachment
{
  Task Remove(Id<User> userId, Id<Issue> issueId, long attachmentId);
}
