/*
 * Request that identifies a single program by its ProgramName value, stored unchanged from the
 * constructor.
 */
using TaskManager.Application.Domain.Program;

namespace TaskManager.Application.Messages.Repositories
{
    internal class LoadProgramByName
    {
        public LoadProgramByName(ProgramName programName) =>
            ProgramName = programName;

        public ProgramName ProgramName { get; }
    }
}
