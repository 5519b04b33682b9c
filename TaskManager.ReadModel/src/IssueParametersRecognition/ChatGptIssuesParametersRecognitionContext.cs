/*
 * Carries the collaborators and contexts that ChatGptIssuesParametersRecognitionContextQuery
 * reads; both collections are required with init, so an object initializer that leaves either out
 * does not compile.
 */
using System.Collections.Generic;

namespace TaskManager.ReadModel.IssueParametersRecognition
{
    public class ChatGptIssuesParametersRecognitionContext
    {
        public required IReadOnlyCollection<CollaboratorData> Collaborators { get; init; }
        public required IReadOnlyCollection<ContextData> Contexts { get; init; }

        public class CollaboratorData
        {
            public string DisplayName { get; set; }
            public string UserId { get; set; }
        }

        public class ContextData
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }
    }
}
