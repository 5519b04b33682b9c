/*
 * Sets a context's colour by mapping a preset number to a colour and applying it with the editor's
 * collaborator record, then saves the context.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Contexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts
{
    public class SetContextPresetNumHandler : IHandleCommand<SetContextPresetNum>
    {
        private readonly IContextsRepository _contextsRepository;
        private readonly ICollaboratorsRepository _collaboratorsRepository;
        private readonly IMapContextPresetsColors _contextPresetsColors;
        
        public SetContextPresetNumHandler(IContextsRepository contextsRepository, ICollaboratorsRepository collaboratorsRepository, IMapContextPresetsColors contextPresetsColors)
        {
            _contextsRepository = contextsRepository;
            _collaboratorsRepository = collaboratorsRepository;
            _contextPresetsColors = contextPresetsColors;
        }
        
        public void Handle(SetContextPresetNum command)
        {
            var context = _contextsRepository.GetById(command.ContextId);
            // Neither lookup is checked for null here, so the context id must exist; the editor
            // goes to SetColor exactly as returned.
            var editor = _collaboratorsRepository.GetByUserId(command.EditorId);
            context.SetColor(editor, _contextPresetsColors.GetColor(command.PresetNum));
            _contextsRepository.Save(context, command);
        }
    }
}
