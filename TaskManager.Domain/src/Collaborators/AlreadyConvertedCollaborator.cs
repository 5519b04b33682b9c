using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Collaborators;

/// <summary>
/// The collaborator has already been converted, so no more changes or actions
/// may be performed.
/// </summary>
public class AlreadyConvertedCollaborator : InvalidObjectState
{
    /// <summary>
    /// The message uses collaborator.Id, so collaborator must not be null.
    /// </summary>
    public AlreadyConvertedCollaborator(Collaborator collaborator) 
        : base($"Collaborator {collaborator.Id} is converted")
    {
    }
}
