/*
 * Gets an issues list by its name, deriving the list id from the name alone. When nothing is
 * stored, it creates a new list built with the given collaborator, that id and the name. The plain
 * overload and the transactional overload follow the same path.
 */
using System.Data;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using TaskManager.Application.Issues;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssuesListRepository : EventSourcedEntityRepository<IssuesList>, IIssuesListRepository
{
  private readonly IGenerateIssuesListId _issuesListIdGenerator;

  public IssuesListRepository(
    IEventsStream<IssuesList> eventsStream,
    IGenerateIssuesListId issuesListIdGenerator,
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<IssuesList> mapper,
    IUpcastEvents<IssuesList> issuesList,
    ILoggerFactory loggerFactory) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, issuesList, loggerFactory)
  {
    _issuesListIdGenerator = issuesListIdGenerator;
  }

  public IssuesList GetByName(Collaborator collaborator, string name)
  {
    // Only the name feeds the id. The collaborator is used solely by the fallback constructor, so
    // a stored list comes back as loaded no matter which collaborator asks for it.
    var id = _issuesListIdGenerator.GenerateUsingName(name);
    return GetById(id) ?? new IssuesList(collaborator, id, name);
  }

  public async Task<IssuesList> GetByNameAsync(IDbTransaction dbTransaction, Collaborator collaborator, string name)
  {
    var id = _issuesListIdGenerator.GenerateUsingName(name);
    return await GetByIdAsync(dbTransaction, id) ?? new IssuesList(collaborator, id, name);
  }
}
