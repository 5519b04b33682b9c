/*
 * Finds the assistant conversation that one user holds about one issue. The conversation id is
 * built from the owner id and the issue id together, so the owner is part of the key as well as
 * the issue. The other base-repository dependencies are passed straight through to the base
 * constructor.
 */
using Microsoft.Extensions.Logging;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.IssueAssistance;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Repositories;

public class IssueAssistantConversationsRepository : EventSourcedEntityRepository<IssueAssistantConversation>, IIssueAssistantConversationsRepository
{
  private readonly IGenerateIssueAssistantConversationId _issueAssistantConversationIds;

  public IssueAssistantConversationsRepository(
    IEventsStream<IssueAssistantConversation> eventsStream,
    IApplyEventId eventIdApplicator,
    IApplyCorrelationId correlationIdApplicator,
    IMapEventStream<IssueAssistantConversation> mapper,
    IUpcastEvents<IssueAssistantConversation> eventsUpcaster,
    ILoggerFactory loggerFactory,
    IGenerateIssueAssistantConversationId issueAssistantConversationIds) :
  base(eventIdApplicator, correlationIdApplicator, eventsStream, eventsUpcaster, loggerFactory)
  {
    _issueAssistantConversationIds = issueAssistantConversationIds;
  }

  public IssueAssistantConversation GetForIssue(
    Id<User> ownerId,
    Id<Issue> issueId)
  {
    // Both the owner id and the issue id are inputs to the generator. The returned id is the only
    // key used for the load.
    var id = _issueAssistantConversationIds.Generate(ownerId, issueId);
    // Unlike the help request and activity stream lookups, no fallback is built with ??. A pair
    // with no stored events yields whatever GetById returns for an unknown id.
    return GetById(id);
  }
}
