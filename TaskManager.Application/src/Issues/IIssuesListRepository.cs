/*
 * Adds looking up an issues list by collaborator and name to the event-sourced repository.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Issues;
public interface IIssuesListRepository
  : IEventSourcedEntityRepository<IssuesList>
{
  IssuesList GetByName(Collaborator collaborator, string name);
}
