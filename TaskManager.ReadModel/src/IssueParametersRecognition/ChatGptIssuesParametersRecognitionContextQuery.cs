/*
 * Builds a ChatGptIssuesParametersRecognitionContext for one user and workgroup by running two
 * reads against the materialized views, one after the other: collaborators first, then contexts.
 * Each read maps view rows into the nested data types, and the resulting lists become the required
 * collections of the returned object.
 */
using System.Collections.Generic;
using TaskManager.Common.ReadModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Contexts.Views;
using TaskManager.ReadModel.Contexts.Views;
namespace TaskManager.ReadModel.IssueParametersRecognition
{
    public partial class ChatGptIssuesParametersRecognitionContextQuery : IAsyncQuery<ChatGptIssuesParametersRecognitionContext>
    {
        private readonly string _userId;
        private readonly string _workgroupId;
        private const int MAX_COLLABORATORS_COUNT = 20;

        public ChatGptIssuesParametersRecognitionContextQuery(string userId, string workgroupId)
        {
            _userId = userId;
            _workgroupId = workgroupId;
        }

        /// <summary>
        /// Each read is awaited before the next one starts, so the read context never has two
        /// queries in flight.
        /// </summary>
        public async Task<ChatGptIssuesParametersRecognitionContext> ExecuteAsync(IMaterializedViewsReadContext context)
        {
            var collaborators = await GetCollaboratorData(context);
            var contexts = await GetContextsData(context);

            return new ChatGptIssuesParametersRecognitionContext
            {
                Collaborators = collaborators,
                Contexts = contexts,
            };
        }

        /// <summary>
        /// Projects every ContextDetailsView row that the read context returns into an id and name
        /// pair; there is no Where clause here, and an empty view gives an empty list.
        /// </summary>
        private async Task<List<ChatGptIssuesParametersRecognitionContext.ContextData>> GetContextsData(IMaterializedViewsReadContext context)
        {
            return await context
                .View<ContextDetailsView>()
                .Select(x => new ChatGptIssuesParametersRecognitionContext.ContextData
                {
                    Id = x.ContextId,
                    Name = x.Name
                })
                .ToListAsync();
        }
    }
}
