/*
 * Wraps another IEnqueueCommand so that each enqueue also tells the queues monitor the current
 * user's queue has changed, and callers get back the inner queue's id unchanged.
 */
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Commands
{
    public class UserObservableCommandsQueueProxy : IEnqueueCommand
    {
        private readonly IEnqueueCommand _innerQueue;
        private readonly UserProfile _userProfile;
        private readonly IObserveCommandsQueues<Id<User>> _queuesMonitor;

        public UserObservableCommandsQueueProxy(IEnqueueCommand innerQueue, UserProfile userProfile, IObserveCommandsQueues<Id<User>> queuesMonitor)
        {
            _innerQueue = innerQueue;
            _userProfile = userProfile;
            _queuesMonitor = queuesMonitor;
        }

        public async Task<string> EnqueueCommand(ICommand command)
        {
            var commandId = await _innerQueue.EnqueueCommand(command);

            // Runs only after the inner enqueue completes; if it throws, no notification is sent.
            _queuesMonitor.NotifyChanged(_userProfile.UserId);

            return commandId;
        }
    }
}
