namespace TaskManager.Identity
{
    /// <summary>
    /// Names of identity scopes, used by the APIs.
    /// </summary>
    public static class IdentityScopes
    {
        /// <summary>
        /// Account API.
        /// </summary>
        public static string Account = "account";
 
        /// <summary>
        /// Events Store API.
        /// </summary>
        public static string EventsStore = "events-store";

        /// <summary>
        /// Attachments Store API.
        /// </summary>
        public static string AttachmentsStore = "attachments-store";

        /// <summary>
        /// Public API.
        /// </summary>
        public static string PublicApi = "public-api";

        /// <summary>
        /// Users synchronization API.
        /// </summary>
        public static string UsersSynchronization = "users-synchronization";
    }
}
