/*
 * Deletes a context for an editor. It resolves the editor's collaborator from the user id, loads
 * the context, lets the context's own Delete act with that collaborator, and saves the result with
 * the command.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.Contexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts;

public class DeleteContextHandler : IHandleCommand<DeleteContext>
{
    public DeleteContextHandler(IContextsRepository contexts, ICollaboratorsRepository collaborators)
    {
        _contexts = contexts;
        _collaborators = collaborators;
    }

    public void Handle(DeleteContext command)
    {
        var collaborator = _collaborators.GetByUserId(command.EditorId);
        var context = _contexts.GetById(command.ContextId);

        context.Delete(collaborator);

        _contexts.Save(context, command);
    }

    private readonly IContextsRepository _contexts;
    private readonly ICollaboratorsRepository _collaborators;
}
