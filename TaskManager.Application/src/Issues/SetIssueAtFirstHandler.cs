/*
 * Accepts SetIssueAtFirst commands and changes nothing.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class SetIssueAtFirstHandler : IHandleCommand<SetIssueAtFirst>
{
    public void Handle(SetIssueAtFirst command)
    {
    }
}
