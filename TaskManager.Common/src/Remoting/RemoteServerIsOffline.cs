/*
 * Exception with the fixed message "Remote server is offline"; the parameterless constructor
 * passes no inner exception.
 */
using System;

namespace TaskManager.Common.Remoting
{
    public class RemoteServerIsOffline : Exception
    {
        public RemoteServerIsOffline()
            : this(null)
        {
        }

        public RemoteServerIsOffline(Exception exception)
            : base("Remote server is offline", exception)
        {

        }
    }
}
