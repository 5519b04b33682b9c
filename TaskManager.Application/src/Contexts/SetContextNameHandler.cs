/*
 * Renames a context. It loads the context and the editor's collaborator, calls the context's
 * SetName with both, and saves the context with the command. The name rules (white-space,
 * uniqueness and length) are held in ContextNameValidator, which implements the validator
 * interface for this same command.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts;

public class SetContextNameHandler : IHandleCommand<SetContextName>
{
    public SetContextNameHandler(IContextsRepository contextsRepository, ICollaboratorsRepository collaboratorsRepository)
    {
        _contextsRepository = contextsRepository;
        _collaboratorsRepository = collaboratorsRepository;
    }

    public void Handle(SetContextName command)
    {
        var context = _contextsRepository.GetById(command.ContextId);
        var collaborator = _collaboratorsRepository.GetByUserId(command.EditorId);
        
        context.SetName(collaborator, command.Name);
        
        _contextsRepository.Save(context, command);
    }

    private readonly IContextsRepository _contextsRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;
}
