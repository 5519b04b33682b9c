/*
 * Answers whether a context name is free: it returns true when no context other than the given id
 * carries exactly that name. Passing the id of the context being renamed keeps its own current
 * name from counting as a clash.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Contexts.Views;

namespace TaskManager.ReadModel.Contexts
{
    public class IsContextNameUnique : IAsyncQuery<bool>
    {
        private readonly string _name;
        private readonly string _contextId;

        public IsContextNameUnique(string name, string contextId)
        {
            _name = name;
            _contextId = contextId;
        }

        public async Task<bool> ExecuteAsync(IMaterializedViewsReadContext dbContext)
        {
            return !await dbContext.View<ContextDetailsView>().Where(c => c.Name == _name && c.ContextId != _contextId)
                .Select(c=>c.ContextId).AnyAsync();
        }
    }
}
