/*
 * Result of an alias-availability check, deserialized from a JSON response.
 */
namespace TaskManager.Infrastructure.Users {
    public class AliasAvailability {
        public bool IsAvailable { get; set; }
    }
}
