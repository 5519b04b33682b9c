/*
 * Declares an InvalidOperation subtype whose only constructor passes a caller-given message to the
 * base.
 */
namespace TaskManager.Auth.Domain
{
    using TaskManager.Common.Exceptions;

    public class ActivatedAccountRequired : InvalidOperation
    {
        public ActivatedAccountRequired(string message)
            : base(message)
        {
        }
    }
}
