/*
 * Carries a request to make a user the requester of an issue, with that user's identity and
 * profile data; through IChangeRequesterCommand it shares ChangeRequesterHandler's path with
 * ChangeRequesterV2.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues
{
    public class ChangeRequester : Command, IChangeRequesterCommand
    {
        [Obsolete]
        public ChangeRequester()
        { }

        public Id<Issue> IssueId { get; set; }
        public Id<User> EditorId { get; set; }

        /// <summary>
        /// No virtual flag is carried, so the handler works it out from this id.
        /// </summary>
        public Id<User> NewRequesterId { get; set; }
        public string NewRequesterDisplayName { get; set; }
        public string NewRequesterOriginalDisplayName { get; set; }
        public string NewRequesterEmailAddress { get; set; }
        public string NewRequesterAvatarPath { get; set; }
        public string NewRequesterAvatarVariant { get; set; }
    }
}
