/*
 * Declares synchronizing project data into an issue under a command; an overload also takes
 * additional events.
 */
using System.Collections.Generic;
using TaskManager.Application.Projects;
using TaskManager.Domain.Issues.Providers;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;
namespace TaskManager.Application.Projects;
public interface ISynchronizeProjectIssueData
{
  void Synchronize(IIssue issue, ICommand command);
  void Synchronize(IIssue issue, IEnumerable<IEvent> additionalEvents, ICommand command);
}
