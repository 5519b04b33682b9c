/*
 * Holds the outcome of an account registration: a success flag, plus either the issued auth data
 * or a RegistrationError describing the failure. The static factories are the usual way to build
 * one.
 */
namespace TaskManager.Infrastructure.Auth;

public class AccountRegistrationResult
{
    public RegistrationError Error { get; }
    public bool IsSuccessful { get; }
    public AuthData AuthData { get; }

    public AccountRegistrationResult(bool isSuccessful, RegistrationError error, AuthData authData)
    {
        IsSuccessful = isSuccessful;
        Error = error;
        AuthData = authData;
    }

    public static AccountRegistrationResult Fail(RegistrationError error)
    {
        // A failure never carries auth data, so AuthData is null whenever IsSuccessful is false.
        return new AccountRegistrationResult(false, error, null);
    }

    public static AccountRegistrationResult Success(AuthData authData)
    {
        // A success still sets Error to RegistrationError.Unknown, so callers must test
        // IsSuccessful rather than Error.
        return new AccountRegistrationResult(true, RegistrationError.Unknown, authData);
    }
}
