/*
 * Asynchronously builds an issue-parameter recognizer for a user, given context parameters and the
 * RecognitionEngine value that selects the engine kind.
 */
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Recognition.Issues.Parameters;

public interface ICreateIssueParametersRecognitionEngine
{
    /// <summary>
    /// In RecognitionEngine, Default equals Parser and Openrouter equals Llm, so an implementation
    /// receives the same value for either name and cannot tell them apart.
    /// </summary>
    Task<IRecognizeIssueParameters> CreateForUser(Id<User> userId, RecognitionContextParams contextParams, RecognitionEngine engine);
}
