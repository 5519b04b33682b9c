/*
 * Builds the correlation id stamped on events from the current user's profile and the command
 * being handled. It takes the user id and client name from the profile, and the command id, source
 * and attempt from the command.
 */
namespace TaskManager.Infrastructure.Events
{
    using Application;
    using EventSourcing;
    using EventSourcing.Commands;

    public class UserEventsCorrelationIdApplicator : EventsCorrelationIdApplicator
    {
        private readonly UserProfile _userProfile;

        public UserEventsCorrelationIdApplicator(UserProfile userProfile) => this._userProfile = userProfile;

        /// <summary>
        /// A null command still yields a correlation id: null command id, source "?" and attempt 0.
        /// The profile itself is used without a null check, so it must be set.
        /// </summary>
        protected override CorrelationId BuildCorrelationId(ICommand command) =>
            new CorrelationId(
                (string)this._userProfile.UserId,
                command?.CommandId.ToString(),
                command?.SourceId ?? "?",
                command?.AttemptId ?? 0,
                this._userProfile.ClientName);
    }
}
