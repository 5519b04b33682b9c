/*
 * Exception type that adds no members beyond those inherited from Exception.
 */
using System;

namespace TaskManager.Infrastructure.Commands
{
    public class CannotRevertNotConsentedChanges : Exception
    {
    }
}
