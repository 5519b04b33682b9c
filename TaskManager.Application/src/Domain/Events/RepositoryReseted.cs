/*
 * Domain event with no data, signalling that a repository was reset.
 */
using System.Text.Json.Serialization;
using AgentModel;

namespace TaskManager.Application.Domain.Events;

internal class RepositoryReseted : DomainEvent;
