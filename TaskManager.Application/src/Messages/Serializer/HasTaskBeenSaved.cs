/*
 * Message carrying one TaskSnapshot, which is set once in the internal constructor.
 */
using System.Threading.Tasks;
using TaskManager.Application.Domain;

namespace TaskManager.Application.Messages.Serializer
{
    internal class HasTaskBeenSaved
    {
        public TaskSnapshot Task { get; }

        internal HasTaskBeenSaved(TaskSnapshot task) =>
            Task = task;
    }
}
