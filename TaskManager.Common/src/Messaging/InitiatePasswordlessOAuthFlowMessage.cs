/*
 * Same fields as the passwordless auth message, plus a return URL. Every one of its own properties
 * has a public setter.
 */
using TaskManager.Common.Language;

namespace TaskManager.Common.Messaging;

public class InitiatePasswordlessOAuthFlowMessage : Message
{
    public string Email { get; set; }
    public string MagicLinkToken { get; set; }
    public string AccessCode { get; set; }
    public string UserDisplayName { get; set; }
    public UserLanguage Language { get; set; }
    public long AccountId { get; set; }
    public string Source { get; set; }
    public string ReturnUrl { get; set; }
}
