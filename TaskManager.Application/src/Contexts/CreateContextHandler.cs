/*
 * Creates a context from either version of the creation command. The first version's preset number
 * is turned into a colour string by the injected mapper, while the second carries the colour
 * directly. Both then share one path: it looks up the owner's collaborator, refuses an id that is
 * already in use, builds the Context and saves it with the command.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Contexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts;

public class CreateContextHandler : IHandleCommand<CreateContext>, IHandleCommand<CreateContextV2>
{
    public CreateContextHandler(
        IContextsRepository contexts,
        ICollaboratorsRepository collaboratorsRepository,
        IMapContextPresetsColors contextPresetsColorsMapper)
    {
        _contexts = contexts;
        _collaboratorsRepository = collaboratorsRepository;
        _contextPresetsColorsMapper = contextPresetsColorsMapper;
    }

    public void Handle(CreateContext command)
    {
        // Only the first version goes through the mapper; the colour it returns is then passed on
        // exactly like a colour that came in the command.
        var color = _contextPresetsColorsMapper.GetColor(command.PresetNum);
        CreateContext(command, command.Id, command.OwnerUserId, command.Name, color);
    }

    public void Handle(CreateContextV2 command)
    {
        CreateContext(command, command.Id, command.OwnerUserId, command.Name, command.Color);
    }

    private void CreateContext(
        ICommand command,
        Id<Context> contextId,
        Id<Domain.Users.User> ownerUserId,
        string name,
        string color)
    {
        var ownerCollaborator = _collaboratorsRepository.GetByUserId(ownerUserId);

        var context = _contexts.GetById(contextId);
        // A context found under this id means the id is taken, so creation stops with
        // InvalidOperation before anything is saved.
        if (context != null)
            throw new InvalidOperation($"Context with id {contextId} already exists");

        context = new Context(contextId, ownerCollaborator, name, color);
        _contexts.Save(context, command);
    }

    private readonly IContextsRepository _contexts;
    private readonly ICollaboratorsRepository _collaboratorsRepository;
    private readonly IMapContextPresetsColors _contextPresetsColorsMapper;
}
