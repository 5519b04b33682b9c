/*
 * Message marking one program as invalid, carrying the program name, an error title, an error
 * message and an image as bytes, all stored as given.
 */
using System.Collections.Immutable;

namespace TaskManager.Application.Messages.TaskPresenter
{
    public sealed class MarkProgramAsInvalid
    {
        public string ProgramName { get; }
        public string ErrorTitle { get; }
        public string ErrorMessage { get; }
        public ImmutableArray<byte> Image { get; }
        public MarkProgramAsInvalid(string programName, string errorTitle, string errorMessage, ImmutableArray<byte> image)
        {
            ProgramName = programName;
            ErrorMessage = errorMessage;
            ErrorTitle = errorTitle;
            Image = image;
        }
    }
}
