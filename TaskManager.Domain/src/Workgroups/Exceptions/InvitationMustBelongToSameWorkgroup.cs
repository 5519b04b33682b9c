/*
 * Invalid-operation error whose message text comes entirely from the caller.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class InvitationMustBelongToSameWorkgroup : InvalidOperation
{
    public InvitationMustBelongToSameWorkgroup(string message) 
        : base(message)
    {
    }
}
