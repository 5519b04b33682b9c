/*
 * Immutable pair of a command's events and the streams that received them; both references are
 * kept as passed, not copied.
 */
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
using System.Collections.Generic;

namespace TaskManager.Infrastructure.Commands
{
  public class CommandEventsStreams
  {
    public CommandEventsStreams(IReadOnlyCollection<IEvent> events, IReadOnlyCollection<CommandEventsStream> streamsWithEvents)
    {
      Events = events;
      StreamsWithEvents = streamsWithEvents;
    }

    public IReadOnlyCollection<IEvent> Events { get; }

    public IReadOnlyCollection<CommandEventsStream> StreamsWithEvents { get; }
  }
}
