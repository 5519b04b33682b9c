/*
 * Empty message type; it carries no data, so only its type matters.
 */
namespace TaskManager.Application.Messages.Serializer
{
    public class ResetSerializer
    {
    }
}
