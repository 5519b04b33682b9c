/*
 * Removes an issue from a context on behalf of an editor. It loads the context and the editor's
 * collaborator record, has the context detach the issue, and saves the context with the command.
 * Neither lookup is checked for null before use.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Application.Contexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class DetachContextHandler : IHandleCommand<DetachContext>
{
    private readonly IContextsRepository _contextsRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;

    public DetachContextHandler(IContextsRepository contextsRepository, ICollaboratorsRepository collaboratorsRepository)
    {
        _contextsRepository = contextsRepository;
        _collaboratorsRepository = collaboratorsRepository;
    }

    public void Handle(DetachContext command)
    {
        var context = _contextsRepository.GetById(command.ContextId);
        var editor = _collaboratorsRepository.GetByUserId(command.EditorId);

        context.DetachIssue(editor, command.IssueId);

        _contextsRepository.Save(context, command);
    }
}
