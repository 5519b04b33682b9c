/*
 * Bundles what ChatGptUserContextQuery collects for one user: collaborators, projects and
 * contexts, each a required collection set at construction.
 */
using System.Collections.Generic;

namespace TaskManager.ReadModel.IssueParametersRecognition;

public class ChatGptUserContext
{
    public required IReadOnlyCollection<CollaboratorData> Collaborators { get; init; }
    public required IReadOnlyCollection<ProjectData> Projects { get; init; }
    public required IReadOnlyCollection<ContextData> Contexts { get; init; }

    public class CollaboratorData
    {
        public string DisplayName { get; set; }
        public string UserId { get; set; }
    }

    public class ProjectData
    {
        public string Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The id of the issue this project row points to; ChatGptUserContextQuery fills it from
        /// ProjectDetailsView.IssueId.
        /// </summary>
        public string RootIssueId { get; set; }
    }

    public class ContextData
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
