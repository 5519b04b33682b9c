/*
 * Handler for an [Obsolete] command whose Handle body is empty, so dispatching it changes no
 * state.
 */
using System;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

[Obsolete]
public class DetachRejectedIssueInvitationHandler : IHandleCommand<DetachRejectedIssueInvitation>
{
    public void Handle(DetachRejectedIssueInvitation command)
    {
    }
}
