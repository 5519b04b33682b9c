/*
 * Thrown as an invalid object state when the data needed to attach an issue is not set.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues;

namespace TaskManager.Domain.Projects.Exceptions
{
    public class AttachingIssueDataRequired : InvalidObjectState
    {
        public AttachingIssueDataRequired(Id<Issue> issueId)
            : base($"Required data for attaching issue {issueId} is not set")
        {
        }
    }
}
