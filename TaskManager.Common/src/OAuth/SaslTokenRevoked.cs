/*
 * Exception type with no members beyond those inherited from Exception.
 */
namespace TaskManager.Common.OAuth
{
	public class SaslTokenRevoked: Exception
	{
	}
}
