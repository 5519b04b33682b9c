/*
 * Reacts to user logins. For an initialized profile, it tells the remote events observer that the
 * user's streams changed. For an uninitialized profile, it signals one static AutoResetEvent that
 * all instances share.
 */
using System.Threading;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Remoting;

namespace TaskManager.Infrastructure.Users {
    public class UsersLoginObserver : IObserveUsersLogin {
        /// <summary>
        /// Static, so every instance exposes the same handle. AutoResetEvent releases one waiter
        /// per Set and then resets itself.
        /// </summary>
        private static       AutoResetEvent WaitHandle { get; }
        private readonly     IObserveRemoteEventsStreams<Id<User>> _remoteEventsStreams;

        public WaitHandle  NotInitializedUserLoggedInSignal => WaitHandle;

        static UsersLoginObserver() {
            WaitHandle = new AutoResetEvent(false);
        }

        public UsersLoginObserver(IObserveRemoteEventsStreams<Id<User>> remoteEventsStreams) {
            _remoteEventsStreams = remoteEventsStreams;
        }

        public void Notify(UserProfile profile) {
            if (profile.IsInitialized)
                _remoteEventsStreams.NotifyChanged(profile.UserId);
            else
                WaitHandle.Set();
        }
    }
}
