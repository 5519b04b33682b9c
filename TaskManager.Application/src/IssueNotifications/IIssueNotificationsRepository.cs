/*
 * Adds a per-user lookup of an issue's notifications, and a listing of all notifications entities,
 * to the event-sourced repository.
 */
using TaskManager.Domain.Issues;
using TaskManager.Domain.IssueNotifications;
using TaskManager.Domain.Users;
using TaskManager.Common;
using System.Collections.Generic;
namespace TaskManager.Application.IssueNotifications;
public interface IIssueNotificationsRepository
  : IEventSourcedEntityRepository<TaskManager.Domain.IssueNotifications.IssueNotifications>
{
  TaskManager.Domain.IssueNotifications.IssueNotifications GetForIssue(Id<User> userId, Id<Issue> issueId);
  IEnumerable<Domain.IssueNotifications.IssueNotifications> GetAll();
}
