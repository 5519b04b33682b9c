using System.Collections.Generic;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
namespace TaskManager.Application.Projects;
/// <summary>
/// Applies project locks to all issues managed by the provided list of project events.
/// </summary>
public interface IPropagateProjectIssueLocks
{
  /// <summary>
  /// The events come from the project, and the command covers every resulting issue change.
  /// </summary>
  void Execute(IEnumerable<IEvent> projectChangingEvents, ICommand command);
}
