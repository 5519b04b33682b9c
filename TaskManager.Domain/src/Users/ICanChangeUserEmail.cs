/*
 * Exposes a string user identifier for types marked as able to change user email.
 */
namespace TaskManager.Domain.Users {
    public interface ICanChangeUserEmail {
        string UserId { get; }
    }
}
