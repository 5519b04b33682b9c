/*
 * Settable message with email, token, display name, UserLanguage and account id. It derives from
 * Message, so it has no user-scoped id.
 */
using TaskManager.Common.Language;

namespace TaskManager.Common.Messaging
{
    public class InitiateAccountEmailConfirmation : Message
    {
        public string Email { get; set; }
        public string Token { get; set; }
        public string UserDisplayName { get; set; }
        /// <summary>
        /// User's language
        /// </summary>
        public UserLanguage Language { get; set; }
        public long AccountId { get; set; }
    }
}
