namespace TaskManager.Auth.Domain
{
    using TaskManager.Common.Exceptions;

    /// <summary>
    /// Thrown when no account manager is supplied to email confirmation.
    /// </summary>
    public class AccountManagerRequired : InvalidPermissions
    {
        public AccountManagerRequired(string message)
            : base(message)
        {
        }
    }   
}
