namespace TaskManager.Auth.Domain
{
    using TaskManager.Common.Exceptions;

    /// <summary>
    /// Thrown when no account manager is supplied to email confirmation.
    /// </summary>
    public class AccountManagerRequired : InvalidPermissions
    {
        /// <summary>
        /// For Assert.ArgumentNotNull without parameters; names the missing argument as the
        /// message.
        /// </summary>
        public AccountManagerRequired()
            : this("accountManager")
        {
        }

        public AccountManagerRequired(string message)
            : base(message)
        {
        }
    }   
}
