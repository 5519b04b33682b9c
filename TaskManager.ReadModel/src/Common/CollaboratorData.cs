/*
 * Holds one collaborator's profile, identity and status flags as a plain settable object, carried
 * as the payload of a collaborator contact. The constructor starts AdditionalEmails as an empty
 * list, so callers can add to it without a null check.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaskManager.ReadModel.Common
{
    public class CollaboratorData
    {
        public CollaboratorData() => AdditionalEmails = new List<string>();

        public string CollaboratorId { get; set; }
        public string UserId { get; set; }
        public string DisplayName { get; set; }
        public string OriginalDisplayName { get; set; }
        public string ShortName { get; set; }
        public string Alias { get; set; }
        public string Email { get; set; }
        public List<string> AdditionalEmails { get; set; }
        public string AvatarPath { get; set; }
        public bool IsVirtualUser { get; set; }
        public string AvatarVariant { get; set; }
        public bool WasInvited { get; set; }
        /// <summary>
        /// Newtonsoft's ISO date converter writes and reads this nullable timestamp as an ISO 8601
        /// string.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime? InvitationProposalSnoozedAt { get; set; }
        public bool IsVerified { get; set; }
        public bool IsRemoved { get; set; }
        public bool IsDeleted { get; set; }
        public string EditorUserId { get; set; }
    }
}
