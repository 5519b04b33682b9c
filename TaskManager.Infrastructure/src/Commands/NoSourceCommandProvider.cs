/*
 * Source-command provider that always reports no source command id, shared through the static
 * Instance.
 */
namespace TaskManager.Infrastructure.Commands
{
    public class NoSourceCommandProvider : IProvideSourceCommandId
    {
        public static readonly NoSourceCommandProvider Instance = new NoSourceCommandProvider();

        public long? GetSourceCommandId()
        {
            return null;
        }
    }
}
