/*
 * Declares a retired transient command carrying an issue id and a set of strings; its handler does
 * nothing with it, so stored instances need only deserialise.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueChangesIndicators;

/// <summary>
/// Retired transient command kept so stored instances still deserialise.
/// </summary>
[Obsolete("Left for backward compatibility")]
public class UpdateIssueChangeIndicatorLists : Command, ITransientCommand
{
    private UpdateIssueChangeIndicatorLists()
    {
    }

    /// <summary>
    /// The private setter means only deserialisation or this class can set the reversal flag.
    /// </summary>
    public bool RemoveDuringReversal { get; private set; }
    public Id<Domain.Issues.Issue> IssueId { get; set; }
    public IEnumerable<string> IssueAttachedToLists { get; set; }
}
