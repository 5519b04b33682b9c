/*
 * Remote streams state store that keeps nothing. Get returns null, HasAnyDataForUser returns
 * false, and Set and Invalidate do nothing, so callers always see no stored state.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges;

namespace TaskManager.Infrastructure.Synchronization {
    public class NoOpRemoteStreamsStateStore : IStoreRemoteStreamsState {
        public StreamTypesRemoteChanges Get(Id<User> userId) => null;
        public bool HasAnyDataForUser(Id<User> userId) => false;
        public void Set(Id<User> userId, StreamTypesRemoteChanges changes) {
            
        }

        public void Invalidate(Id<User> userId) {
            
        }
    }
}
