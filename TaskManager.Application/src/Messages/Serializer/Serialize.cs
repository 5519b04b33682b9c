/*
 * Message carrying a task snapshot plus an optional async callback that takes that snapshot; the
 * callback is null when omitted.
 */
using System;
using System.Threading.Tasks;
using TaskManager.Application.Domain;

namespace TaskManager.Application.Messages.Serializer
{
    public sealed class Serialize
    {
        public Serialize(TaskSnapshot snapshot, Func<TaskSnapshot, Task> onSerialized = null)
        {
            OnSerialized = onSerialized;
            Snapshot = snapshot;
        }

        public TaskSnapshot Snapshot { get; }
        public Func<TaskSnapshot, Task> OnSerialized { get; }
    }
}
