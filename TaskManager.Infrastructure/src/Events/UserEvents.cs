/*
 * Limits an event stream to a single user. The scope value is the raw string of that user's id,
 * and ToString renders it as "UserId=<id>" for diagnostics. The scope can be built from a user
 * profile or directly from an id.
 */
namespace TaskManager.Infrastructure.Events
{
    using Common;
    using Common.Exceptions;
    using Domain.Users;
    using EventSourcing;
    using EventSourcing.Store;

    /// <summary>
    /// Ограничение потока событий конкретным пользователем.
    /// </summary>
    /// <seealso cref="TaskManager.EventSourcing.IEventsStreamScope" />
    public interface IUserEventsStreamScope : IEventsStreamScope
    {
        Id<User> UserId { get; }
    }

    public class UserEventsStreamScope : IUserEventsStreamScope
    {
        public UserEventsStreamScope(Application.UserProfile profile)
        {
            // A null profile is rejected here. The Id<User> constructor does no checks at all.
            Assert.ArgumentNotNull<ArgumentRequired>(profile, nameof(profile));
            this.UserId = profile.UserId;
        }

        public UserEventsStreamScope(Id<User> userId) => this.UserId = userId;

        public Id<User> UserId { get; }
        public override string ToString() => "UserId=" + this.UserId.Value;

        /// <summary>
        /// The scope value is the bare id without a prefix; the "UserId=" prefix appears only in
        /// ToString.
        /// </summary>
        public string ScopeValue => this.UserId.Value;
    }
}
