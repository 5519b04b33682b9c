/*
 * Builds a ChatGptUserContext for one user by awaiting three reads in turn against the
 * materialized views: collaborators, then projects, then contexts. Each read maps view rows into
 * the nested data types of ChatGptUserContext, and the three lists become its required
 * collections.
 */
using System.Collections.Generic;
using TaskManager.Common.ReadModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Contexts.Views;
using TaskManager.ReadModel.Contexts.Views;
using TaskManager.ReadModel.Projects.Views;

namespace TaskManager.ReadModel.IssueParametersRecognition;

public partial class ChatGptUserContextQuery : IAsyncQuery<ChatGptUserContext>
{
    private readonly string _userId;
    private const int MAX_COLLABORATORS_COUNT = 20;

    public ChatGptUserContextQuery(string userId)
    {
        _userId = userId;
    }

    /// <summary>
    /// The awaits run in sequence, so the read context handles only one query at a time.
    /// </summary>
    public async Task<ChatGptUserContext> ExecuteAsync(IMaterializedViewsReadContext context)
    {
        var collaborators = await GetCollaboratorData(context);
        var projects = await GetProjectData(context);
        var contexts = await GetContextsData(context);

        return new ChatGptUserContext
        {
            Collaborators = collaborators,
            Projects = projects,
            Contexts = contexts,
        };
    }

    /// <summary>
    /// Keeps only rows with no ParentIssueId whose IsProjectClosed is false, which leaves out
    /// nested and closed projects; the method is static because it uses no instance state.
    /// </summary>
    private static async Task<List<ChatGptUserContext.ProjectData>> GetProjectData(IMaterializedViewsReadContext context)
    {
        return await context
            .View<ProjectDetailsView>()
            .Where(x => x.ParentIssueId == null && x.IsProjectClosed == false)
            .Select(x => new ChatGptUserContext.ProjectData
            {
                Id = x.ProjectId,
                Title = x.Title,
                RootIssueId = x.IssueId
            })
            .ToListAsync();
    }

    /// <summary>
    /// There is no filter, so every ContextDetailsView row the context returns becomes an id and
    /// name pair.
    /// </summary>
    private async Task<List<ChatGptUserContext.ContextData>> GetContextsData(IMaterializedViewsReadContext context)
    {
        return await context
            .View<ContextDetailsView>()
            .Select(x => new ChatGptUserContext.ContextData
            {
                Id = x.ContextId,
                Name = x.Name
            })
            .ToListAsync();
    }
}
