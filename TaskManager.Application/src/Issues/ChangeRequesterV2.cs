/*
 * Holds the same requester-change data as ChangeRequester, plus NewRequesterIsVirtual, which
 * ChangeRequesterHandler uses directly instead of looking the user up; it has no obsolete
 * constructor.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    public class ChangeRequesterV2 : Command, IChangeRequesterCommand
    {
        public Id<Issue> IssueId { get; set; }
        public Id<User> EditorId { get; set; }

        public Id<User> NewRequesterId { get; set; }
        public string NewRequesterDisplayName { get; set; }
        public string NewRequesterOriginalDisplayName { get; set; }
        public string NewRequesterEmailAddress { get; set; }
        public string NewRequesterAvatarPath { get; set; }
        public string NewRequesterAvatarVariant { get; set; }
        /// <summary>
        /// Passed straight into the collaborator creation data.
        /// </summary>
        public bool NewRequesterIsVirtual { get; set; }
    }
}
