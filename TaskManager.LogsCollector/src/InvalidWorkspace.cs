/*
 * Thrown by the collectors when a workspace folder does not exist.
 */
using System;

namespace TaskManager.LogsCollector
{
    internal class InvalidWorkspace : Exception
    {
        public InvalidWorkspace()
        {
        }
    }
}
