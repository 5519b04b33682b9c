/*
 * Request body for name checks; an empty ContextId reaches the query as null.
 */
using TaskManager.Common;
using TaskManager.Domain.Contexts;

namespace TaskManager.Client.Api.Contexts.Model
{
    public class ContextNameValidationModel
    {
        public string Name { get; set; }

        public Id<Context>? ContextId { get; set; }
    }
}
