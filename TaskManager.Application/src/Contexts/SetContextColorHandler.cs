/*
 * Changes a context's colour. The context and the editor's collaborator are loaded, and the
 * context's SetColor receives both the collaborator and the colour. The context is then saved with
 * the command. This handler does not inspect the colour string itself.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts;

public class SetContextColorHandler : IHandleCommand<SetContextColor>
{
    public SetContextColorHandler(IContextsRepository contextsRepository, ICollaboratorsRepository collaboratorsRepository)
    {
        _contextsRepository = contextsRepository;
        _collaboratorsRepository = collaboratorsRepository;
    }

    public void Handle(SetContextColor command)
    {
        var context = _contextsRepository.GetById(command.ContextId);
        var editor = _collaboratorsRepository.GetByUserId(command.EditorId);

        context.SetColor(editor, command.Color);

        _contextsRepository.Save(context, command);
    }

    private readonly IContextsRepository _contextsRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;
}
