/*
 * Defines the AttachContext command and a handler that attaches an issue to a context on behalf of
 * an editor. The handler loads the context and the editor's collaborator record, then lets the
 * context decide through AttachIssue. The context is saved only when that call returns true; the
 * issue itself is neither loaded nor saved.
 */
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Application.Collaborators;
using TaskManager.Application.Contexts;
using TaskManager.Domain.Contexts;

namespace TaskManager.Application.Issues;

public class AttachContext : Command
{
    public Id<Issue> IssueId { get; set; }
    public Id<User> EditorId { get; set; }
    public Id<Context> ContextId { get; set; }
    
    public AttachContext()
    {}
}

public class AttachContextHandler : IHandleCommand<AttachContext>
{
    private readonly IContextsRepository _contextsRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;

    public AttachContextHandler(IContextsRepository contextsRepository, ICollaboratorsRepository collaboratorsRepository)
    {
        _contextsRepository = contextsRepository;
        _collaboratorsRepository = collaboratorsRepository;
    }

    public void Handle(AttachContext command)
    {
        var context = _contextsRepository.GetById(command.ContextId);
        var collaborator = _collaboratorsRepository.GetByUserId(command.EditorId);

        if (context.AttachIssue(collaborator, command.IssueId))
        {
            _contextsRepository.Save(context, command);
        }
    }
}
