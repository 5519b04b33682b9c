/*
 * Declares collaborator lookup by user id or collaborator id, listing all of them, and saving a
 * collaborator along with the command that caused the change.
 */
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
namespace TaskManager.Application.Collaborators;
public interface ICollaboratorsRepository
{
  IEnumerable<Collaborator> GetAll();
  Collaborator GetByUserId(Id<User> userid);
  Collaborator GetByCollaboratorId(Id<Collaborator> collaboratorId);
  void Save(Collaborator collaborator, TaskManager.EventSourcing.Commands.ICommand command);
}
