/*
 * Holds a message variant and reference set by its primary constructor; the setters are private,
 * so the values stay as constructed.
 */
namespace TaskManager.Domain.UsersEngagement;

public class UserMobilizationMessage(string variant, string reference)
{
	public string Variant { get; private set; } = variant;
	public string Reference { get; private set; } = reference;
}
