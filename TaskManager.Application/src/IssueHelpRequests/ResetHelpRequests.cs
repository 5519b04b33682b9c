/*
 * Clears an issue's help requests. The command is transient and carries a RemoveDuringReversal
 * flag that only its public constructor sets. The handler loads the help requests, calls Reset,
 * and saves only when Reset returns true.
 */
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueHelpRequests;

public class ResetHelpRequests : Command, ITransientCommand
{
    public Id<Issue> IssueId { get; set; }
    public Id<TaskManager.Domain.Users.User> EditorId { get; set; }
    public bool RemoveDuringReversal { get; private set; }

    public ResetHelpRequests(bool removeDuringReversal) : this()
    {
        RemoveDuringReversal = removeDuringReversal;
    }

    /// <summary>
    /// The protected parameterless constructor, which the public one chains to, leaves
    /// RemoveDuringReversal false.
    /// </summary>
    protected ResetHelpRequests()
    {
    }
}

public class ResetHelpRequestsHandler : IHandleCommand<ResetHelpRequests>
{
    public ResetHelpRequestsHandler(IIssueHelpRequestsRepository helpRequests)
    {
        _helpRequests = helpRequests;
    }

    public void Handle(ResetHelpRequests command)
    {
        var helpRequests = _helpRequests.GetForIssue(command.IssueId);

        if (helpRequests.Reset())
            _helpRequests.Save(helpRequests, command);
    }

    private readonly IIssueHelpRequestsRepository _helpRequests;
}
