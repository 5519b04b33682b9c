/*
 * Exception raised when two collaborators' email addresses differ; the message includes the ids of
 * the target and source collaborators.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Collaborators;

public class SameEmailRequired : InvalidObjectState
{
    public SameEmailRequired(Collaborator targetCollaborator, Collaborator sourceCollaborator) : base($"Email address for collaborator {targetCollaborator.Id} is different than email address for collaborator {sourceCollaborator.Id}") {}
}
