/*
 * Exception thrown when no free alias is found for a requested display name.
 */
using System;

namespace TaskManager.Domain.Collaborators;

public class DisplayNameUnavailable : InvalidOperationException
{

    public DisplayNameUnavailable(string requestedName) : base($"{requestedName} is not available as collaborator display name") {}
}
