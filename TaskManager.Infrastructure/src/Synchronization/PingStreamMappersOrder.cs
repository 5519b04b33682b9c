/*
 * Holds the shared comparer that orders event stream mappers by domain type.
 */
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Cycles;
using TaskManager.Domain.Issues;
using TaskManager.EventSourcing.Store;
using TaskManager.Domain.Users;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.IssueOverdueObservers;

namespace TaskManager.Infrastructure.Synchronization {
    public static class PingStreamMappersOrder {
        /// <summary>
        /// The comparer is built from this array, so each mapper type's position in the array
        /// defines its order. For example, the Collaborator mapper is listed before User, and the
        /// IssuesList mapper is listed last. Adding a mapper type means choosing its position here,
        /// and reordering the entries changes the order in which the streams are mapped.
        /// </summary>
        public static readonly StreamMappersOrderComparer Comparer = new(new[] {
                                                                         typeof(IMapEventStream<Collaborator>),
                                                                         typeof(IMapEventStream<User>),
                                                                         typeof(IMapEventStream<Issue>),
                                                                         typeof(IMapEventStream<Cycle>),
                                                                         typeof(IMapEventStream<Context>),
                                                                         typeof(IMapEventStream<IssueOverdueObserver>),
                                                                         typeof(IMapEventStream<IssuesList>)
                                                                        });
    }
}
