/*
 * Exposes one synchronous, parameterless Refresh operation for the system web proxy.
 */
namespace TaskManager.Infrastructure.Networking
{
    public interface ISystemWebProxy
    {
        void Refresh();
    }
}
