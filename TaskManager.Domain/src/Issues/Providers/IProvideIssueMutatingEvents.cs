/*
 * Exposes the events that mutated an issue, as a plain enumerable.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing;

namespace TaskManager.Domain.Issues.Providers;

public interface IProvideIssueMutatingEvents
{
    IEnumerable<IEvent> MutatingEvents { get; }
}
