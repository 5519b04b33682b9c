/*
 * Accepts the obsolete InviteAssignee command and ignores it, so such commands are consumed
 * without effect.
 */
using System;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Collaborators
{
    [Obsolete("Left for backward compatibility")]
    public class InviteAssigneeHandler : IHandleCommand<InviteAssignee>
    {
        public void Handle(InviteAssignee command)
        {
            // Nothing to do here
        }
    }
}
