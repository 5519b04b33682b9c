/*
 * Loads the stored Message of every view row whose ConversationId matches into a list; an unknown
 * id gives an empty list, and no ordering is applied.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.IssueAssistance.Queries;

public class ConversationMessagesQuery(string conversationId) : 
    IAsyncQuery<IReadOnlyCollection<Message>>
{
    public async Task<IReadOnlyCollection<Message>> ExecuteAsync(
        IMaterializedViewsReadContext context
    ) => await context.View<IssueAssistantConversationMessagesView>()
        .Where(x => x.ConversationId == conversationId)
        .Select(x => x.Message)
        .ToListAsync();
}
