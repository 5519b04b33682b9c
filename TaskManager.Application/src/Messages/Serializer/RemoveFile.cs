/*
 * Message pairing a file name with a task Guid, both stored without checks.
 */
using System;

namespace TaskManager.Application.Messages.Serializer
{
    internal sealed class RemoveFile
    {
        internal RemoveFile(string fileName, Guid taskUid)
        {
            FileName = fileName;
            TaskUId = taskUid;
        }

        internal string FileName { get; }
        internal Guid TaskUId { get; }
    }
}
