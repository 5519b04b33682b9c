/*
 * A disposable transaction that exposes a Token string and a Commit method.
 */
namespace TaskManager.Infrastructure.Events;

public interface IEventsStreamTransaction : IDisposable
{
    string Token { get; }

    void Commit();
}
