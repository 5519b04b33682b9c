/*
 * Defines the exceptions Collaborator raises for a wrong editor and for acting on a removed
 * collaborator, each building its message from the ids.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Collaborators;

public class CollaboratorEditorRequired(Collaborator collaborator, Id<User> editorId) : InvalidOperation($"User {editorId} cannot edit property for collaborator {collaborator.Id}");

public class CollaboratorRemoved(Id<Collaborator> collaboratorId) : InvalidObjectState($"Collaborator {collaboratorId} removed");
