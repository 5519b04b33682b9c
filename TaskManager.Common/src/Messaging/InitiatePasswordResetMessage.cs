/*
 * Settable message holding email, token, UserLanguage, display name and account id. Construction
 * also assigns a generated message id.
 */
using TaskManager.Common.Language;

namespace TaskManager.Common.Messaging
{
    public class InitiatePasswordResetMessage : Message
    {
        public string Email { get; set; }
        public string Token { get; set; }
        public UserLanguage Language { get; set; }
        public string DisplayName { get; set; }
        public long AccountId { get; set; }
    }
}
