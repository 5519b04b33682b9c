/*
 * Message carrying a program name and an image as bytes; its internal constructor limits creation
 * to this assembly.
 */
using System.Collections.Immutable;

namespace TaskManager.Application.Messages.TaskPresenter
{
    public sealed class RemoveProgramLinkError
    {
        public string ProgramName { get; }
        public ImmutableArray<byte> Image { get; }

        internal RemoveProgramLinkError(string programName, ImmutableArray<byte> image)
        {
            ProgramName = programName;
            Image = image;
        }
    }
}
