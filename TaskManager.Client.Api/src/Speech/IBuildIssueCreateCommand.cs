using System.Linq;
using System.Threading.Tasks;
using TaskManager.Application;
using TaskManager.Application.Issues;
using TaskManager.Common;
using TaskManager.Domain.Issues;

namespace TaskManager.Client.Api.Speech
{
    public interface IBuildIssueCreateCommand
    {
        /// <summary>
        /// BuildIssueTitle is synchronous and takes plain text. In BuildFromTranscription,
        /// attachmentId is a raw long rather than a typed Id, so the compiler won't catch a
        /// mixed-up id.
        /// </summary>
        string BuildIssueTitle(string transcription);

        /// <summary>
        /// Creates a new issue command from a transcription of what has been spoken out.
        /// </summary>
        Task<CreateIssueV2> BuildFromTranscription(Transcription transcription, long attachmentId);
    }
}
