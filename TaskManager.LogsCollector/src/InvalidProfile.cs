/*
 * Thrown by DatabaseCollector when a user profile folder does not exist.
 */
using System;

namespace TaskManager.LogsCollector
{
    internal class InvalidProfile : Exception
    {
        public InvalidProfile()
        {
        }
    }
}
