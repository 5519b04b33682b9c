/*
 * Message pairing an old file name with a new one; neither string is checked for null or empty.
 */
namespace TaskManager.Application.Messages.Serializer
{
    public sealed class RenameFile
    {
        public string OldFileName { get; }
        public string NewFileName { get; }

        public RenameFile(string oldFileName, string newFileName)
        {
            OldFileName = oldFileName;
            NewFileName = newFileName;
        }
    }
}
