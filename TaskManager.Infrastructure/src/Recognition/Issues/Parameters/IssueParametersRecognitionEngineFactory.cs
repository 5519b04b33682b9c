/*
 * Chooses and builds an issue parameter recognizer for a user from the requested RecognitionEngine
 * value. Parser and Llm engines are resolved from the Autofac lifetime scope, with the user id
 * passed as a typed parameter. The Llm path first queries the read model for a recognition context
 * and passes that in as well. None returns a shared recognizer that never recognizes anything, and
 * any other value throws ArgumentOutOfRangeException.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.Infrastructure.Recognition.Issues.Parameters.Engines;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.IssueParametersRecognition;

namespace TaskManager.Infrastructure.Recognition.Issues.Parameters;

public class IssueParametersRecognitionEngineFactory : ICreateIssueParametersRecognitionEngine
{
    /// <summary>
    /// The class has no fields, so a single static instance serves every caller.
    /// </summary>
    private static readonly NoIssueParametersRecognitionEngine NoRecognitionEngine = new();
    
    private readonly ILifetimeScope _scope;

    public IssueParametersRecognitionEngineFactory(ILifetimeScope scope)
    {
        _scope = scope;
    }

    public async Task<IRecognizeIssueParameters> CreateForUser(Id<User> userId, RecognitionContextParams? contextParams, RecognitionEngine engine)
    {
        // The workgroup id is passed on as a string only when it is present and not equal to
        // "<unknown>". A null context, a missing id or that value all give null.
        var workgroupId = contextParams?.WorkgroupId is { } knownWorkgroupId && knownWorkgroupId != (Id<Workgroup>)"<unknown>" ? knownWorkgroupId.ToString() : null;
        return engine switch
        {
            RecognitionEngine.Parser => _scope.Resolve<ExactMatchingAssigneeRecognitionEngine>(new TypedParameter(typeof(Id<User>), userId)),
            RecognitionEngine.Llm => await CreateLlmEngine(userId, workgroupId),
            RecognitionEngine.None => NoRecognitionEngine,
            _ => throw new ArgumentOutOfRangeException(nameof(engine), engine, null)
        };
    }
    
    private async Task<IRecognizeIssueParameters> CreateLlmEngine(Id<User> userId, string? workgroupId)
    {
        var readModel = _scope.Resolve<IReadModel>();
        // The context is loaded before resolving because the engine receives it as a constructor
        // parameter matched by type.
        var context = await readModel.Query(new ChatGptIssuesParametersRecognitionContextQuery(userId.Value, workgroupId));
        return _scope.Resolve<OpenAiIssueParametersRecognitionEngine>(new TypedParameter(typeof(Id<User>), userId), new TypedParameter(typeof(ChatGptIssuesParametersRecognitionContext), context));
    }

    /// <summary>
    /// Every text overload forwards to the four-argument one, which completes at once with
    /// NotRecognized; the image method throws NotSupportedException.
    /// </summary>
    private class NoIssueParametersRecognitionEngine : IRecognizeIssueParameters
    {
        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines)
        {
            return await RecognizeParameters(issueId, lines, default, default);
        }
        
        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines, IRecognizeIssueParameters.RecognitionFields? fields)
        {
            return await RecognizeParameters(issueId, lines, fields, default);
        }

        public async Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines, System.Threading.CancellationToken cancellationToken)
        {
            return await RecognizeParameters(issueId, lines, default, cancellationToken);
        }

        public Task<ParametersRecognitionResult> RecognizeParameters(Id<Issue> issueId, TextLines lines, IRecognizeIssueParameters.RecognitionFields? fields, System.Threading.CancellationToken cancellationToken)
        {
            return Task.FromResult(ParametersRecognitionResult.NotRecognized());
        }

        public Task<ParametersRecognitionResult> RecognizeParametersFromImage(Id<Issue> issueId, System.IO.Stream imageStream, string mime, string language, System.Threading.CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }
    }
}
