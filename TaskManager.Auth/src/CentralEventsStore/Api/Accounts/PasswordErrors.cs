/*
 * Defines four InvalidObjectState exceptions across two namespaces, each with a parameterless
 * constructor whose message is its class name: EmailAlreadyTaken and InvalidPassword take it from
 * typeof(...).Name, while InvalidOldPassword and TooWeakPassword repeat it as a literal, so
 * renaming those two would not change their messages.
 */
namespace TaskManager.CentralEventsStore.Api.Accounts
{
    using TaskManager.Common.Exceptions;

    public class EmailAlreadyTaken : InvalidObjectState
    {
        public EmailAlreadyTaken()
            : base(typeof(EmailAlreadyTaken).Name)
        {
        }
    }

    public class InvalidPassword : InvalidObjectState
    {
        public InvalidPassword()
            : base(typeof(InvalidPassword).Name)
        {
        }
    }
}

namespace TaskManager.Auth.Domain
{
    using TaskManager.Common.Exceptions;

    public class InvalidOldPassword : InvalidObjectState
    {
        public InvalidOldPassword()
            : base("InvalidOldPassword")
        {
        }
    }

    public class TooWeakPassword : InvalidObjectState
    {
        public TooWeakPassword()
            : base("TooWeakPassword")
        {
        }
    }
}
