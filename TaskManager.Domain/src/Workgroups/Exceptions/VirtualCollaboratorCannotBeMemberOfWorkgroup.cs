/*
 * The creating Workgroup constructor throws this when the creator is virtual; the caller supplies
 * the message.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class VirtualCollaboratorCannotBeMemberOfWorkgroup : InvalidOperation
{
    public VirtualCollaboratorCannotBeMemberOfWorkgroup(string message)
        : base(message)
    {
    }
}
