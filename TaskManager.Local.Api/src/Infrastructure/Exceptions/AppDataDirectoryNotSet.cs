/*
 * A parameterless ApplicationException subtype, raised without a message and recognised only by
 * its type.
 */
using System;

namespace TaskManager.Local.Api.Infrastructure.Exceptions
{
    internal class AppDataDirectoryNotSet : ApplicationException
    {
        public AppDataDirectoryNotSet()
        {
        }
    }
}
