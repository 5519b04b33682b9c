namespace TaskManager.Auth.Domain
{
    /// <summary>
    /// Marks the account manager that may confirm an account's email.
    /// </summary>
    public interface ICanConfirmAccountEmail
    {
    }
}
