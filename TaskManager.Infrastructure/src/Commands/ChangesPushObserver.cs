using System.Collections.Concurrent;
using System.Threading;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Commands;

public class ChangesPushObserver : IObserveChangesPush<Id<User>>
{
  static ChangesPushObserver()
  {
    // Static, so every observer instance shares one signal and one set of changed ids.
    WaitHandle = new AutoResetEvent(false);
    ChangedUserIds = new ConcurrentDictionary<Id<User>, bool>();
  }

  public WaitHandle RemoteChangesPushedSignal =>
    WaitHandle;

  /// <summary>
  /// Removes each id it hands out, so each id is handed out once and ids added during the read land
  /// in the next batch.
  /// </summary>
  public IEnumerable<Id<User>> IdentifiersWithPushedData =>
    ChangedUserIds.Keys.Where(userId => ChangedUserIds.TryRemove(userId, out _)).ToList();

  public void NotifyChanged(Id<User> userId)
  {
    // TryAdd makes repeat notifications for the same user collapse into one entry until the set is
    // drained.
    ChangedUserIds.TryAdd(userId, true);
    // AutoResetEvent releases a single waiter and then resets, so several notifications before a
    // wait wake it only once.
    WaitHandle.Set();
  }

  private static ConcurrentDictionary<Id<User>, bool> ChangedUserIds;

  private static AutoResetEvent WaitHandle { get; }
}
