/*
 * Events stream transaction that does nothing: Commit and Dispose have no effect and Token is
 * always "0".
 */
using TaskManager.Infrastructure.Events;

namespace TaskManager.Infrastructure.Remoting
{
    public class NoRemoteEventsStreamTransaction : IEventsStreamTransaction
    {
        public NoRemoteEventsStreamTransaction() => Token = "0";

        public void Dispose()
        {
        }

        public string Token { get; }

        public void Commit()
        {
        }
    }
}
