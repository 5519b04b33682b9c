namespace TaskManager.Identity
{
    /// <summary>
    /// Claims describe information about a token's bearer.
    /// This class contains definitions of all custom claims supported by TaskManagert.
    /// </summary>
    public static class TaskManagerClaims
    {
        /// <summary>
        /// Task Manager's account identity.
        /// </summary>
        public static readonly string AccountId = "tm:account_id";
        /// <summary>
        /// User's unique identifier.
        /// </summary>
        public static readonly string UserId = "tm:user_id";
        /// <summary>
        /// User's name to be displayed in the Task Manager application.
        /// </summary>
        public static readonly string DisplayName = "tm:display_name";
        /// <summary>
        /// User's unique email address.
        /// </summary>
        public static readonly string Email = "tm:email";
        /// <summary>
        /// Determines whether this is a new account.
        /// </summary>
        public static readonly string UserWasCreated = "tm:user_created";
        /// <summary>
        /// Flag indicating whether user has a password set.
        /// </summary>
        public static readonly string HasPasswordSet = "tm:has_password_set";
        /// <summary>
        /// Flag indicating whether user's email address was confirmed.
        /// </summary>
        public static readonly string EmailConfirmed = "tm:has_email_confirmed";
        /// <summary>
        /// Contains external provider's access token.
        /// </summary>
        public static readonly string ExternalToken = "tm:external_token";
        /// <summary>
        /// User's last known language ID.
        /// </summary>
        public static readonly string KnownLanguage = "tm:known_language";
    }
}
