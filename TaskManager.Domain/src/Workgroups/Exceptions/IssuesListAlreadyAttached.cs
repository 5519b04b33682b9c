/*
 * Thrown by SetSectionIssuesList when the section already has a different issues list attached;
 * the message names the section.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class IssuesListAlreadyAttached : InvalidOperation
{
    public IssuesListAlreadyAttached(Id<WorkgroupSection> sectionId)
        : base($"Section {sectionId} has issues list already attached")
    {
    }
}
