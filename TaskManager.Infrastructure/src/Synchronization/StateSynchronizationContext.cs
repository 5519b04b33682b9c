/*
 * Holds the per-iteration state that synchronization phases read: the correlation token, the user
 * id, a termination token and a combined cancellation token. The combined token is cancelled when
 * the caller's token is cancelled or when UserLoggedOut reports this context's user, so a logout
 * stops the running work. Disposing releases the linked token source.
 */
using System;
using System.Threading;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Events;

namespace TaskManager.Infrastructure.Synchronization
{
    public class StateSynchronizationContext : IObserveUserProfileLogout, IStateChangeDescriptor, IDisposable
    {
        private readonly CancellationTokenSource _userLoggedOutTokenSource;
        private readonly CancellationTokenSource _synchronizationCancellationTokenSource;

        public IStateChangeCorrelationToken CorrelationToken { get; }
        public CancellationToken TerminationToken { get; }
        public Id<User> UserId { get; }
        
        public CancellationToken CancellationToken { get; }
        public bool IsCancellationRequested => CancellationToken.IsCancellationRequested;
        
        /// <summary>
        /// Passes the same token as both the cancellation token and the termination token, so a
        /// single caller token controls both.
        /// </summary>
        public StateSynchronizationContext(
            CancellationToken cancellationToken,
            IStateChangeCorrelationToken correlationToken,
            Id<User> userId)
            : this(cancellationToken, cancellationToken, correlationToken, userId)
        {
        }
        
        public StateSynchronizationContext(
            CancellationToken cancellationToken,
            CancellationToken terminationToken, 
            IStateChangeCorrelationToken correlationToken,
            Id<User> userId)
        {
            CorrelationToken = correlationToken;
            UserId = userId;
            TerminationToken = terminationToken;
            
            _userLoggedOutTokenSource = new CancellationTokenSource();
            // Cancelling either the logout source or the caller's token cancels this linked
            // source. Cancelling it does not cancel the caller's token.
            _synchronizationCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                _userLoggedOutTokenSource.Token,
                cancellationToken);
            // Kept, so a push still running in the background after Dispose can read it.
            CancellationToken = _synchronizationCancellationTokenSource.Token;
        }

        public void UserLoggedOut(Id<User> userId)
        {
            // A logout for any other user is ignored, so one context only stops for its own user.
            if (UserId == userId)
            {
                _userLoggedOutTokenSource.Cancel();
            }
        }

        public void Dispose()
        {
            // Removes the registrations held on the caller's token.
            _synchronizationCancellationTokenSource.Dispose();
        }
    }
}
