/*
 * Plain message with settable account id, email, display name and language string.
 */
namespace TaskManager.Common.Messaging;

public class AccountEmailConfirmedMessage : Message
{
	public long AccountId { get; set; }
	public string Email { get; set; }
	public string DisplayName { get; set; }
	public string KnownLanguage { get; set; }
}
