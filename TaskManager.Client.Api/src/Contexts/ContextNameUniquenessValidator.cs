/*
 * Answers context-name uniqueness checks by running the IsContextNameUnique read-model query and
 * blocking until its result is ready. Callers therefore get a plain bool synchronously.
 */
using TaskManager.Application.Contexts;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Contexts;
using TaskManager.ReadModel.Contexts;

namespace TaskManager.Client.Api.Contexts
{
    public class ContextNameUniquenessValidator : ICheckContextNameUniqueness
    {
        private readonly IReadModel _readModel;

        public ContextNameUniquenessValidator(IReadModel readModel)
        {
            _readModel = readModel;
        }

        public bool CheckIsUnique(string contextName, Id<Context> id)
        {
            return _readModel.Query(new IsContextNameUnique(contextName, id)).Result;
        }
    }
}
