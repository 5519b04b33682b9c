/*
 * Declares loading a user's collaborators names registry and saving it together with the command
 * that changed it.
 */
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Collaborators;
public interface ICollaboratorsNamesRegistriesRepository
{
  CollaboratorsNamesRegistry GetForUser(Id<User> userId);
  void Save(CollaboratorsNamesRegistry collaborator, TaskManager.EventSourcing.Commands.ICommand command);
}
