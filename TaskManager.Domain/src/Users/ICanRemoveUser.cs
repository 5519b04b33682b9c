/*
 * Exposes a string remover identifier for types marked as able to remove users.
 */
namespace TaskManager.Domain.Users {
    public interface ICanRemoveUser {
        string RemoverId { get; }
    }
}
