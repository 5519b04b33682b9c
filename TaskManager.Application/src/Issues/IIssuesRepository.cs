/*
 * Adds listing all issues to the event-sourced Issue repository.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Issues;
public interface IIssuesRepository
  : IEventSourcedEntityRepository<Issue>
{
  IEnumerable<Issue> GetAll();
}
