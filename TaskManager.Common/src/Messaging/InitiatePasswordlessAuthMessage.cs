/*
 * Settable message holding email, magic link token, access code, display name, UserLanguage,
 * account id and a free-form source string.
 */
using TaskManager.Common.Language;

namespace TaskManager.Common.Messaging;

public class InitiatePasswordlessAuthMessage : Message
{
    public string Email { get; set; }
    public string MagicLinkToken { get; set; }
    public string AccessCode { get; set; }
    public string UserDisplayName { get; set; }
    public UserLanguage Language { get; set; }
    public long AccountId { get; set; }
    public string Source { get; set; }
}
