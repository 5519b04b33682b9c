/*
 * Builds a new workgroup from the command and saves it. Section ids and avatar color fall back to
 * defaults when the command leaves them null. The predefined sections are created with the current
 * application time, and the creator's collaborator record is passed to the Workgroup constructor.
 */
using TaskManager.Application.Collaborators;
using TaskManager.Common;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups
{
    public class CreateWorkgroupHandler : IHandleCommand<CreateWorkgroup>
    {
        private readonly IWorkgroupsRepository _workgroups;
        private readonly ICollaboratorsRepository _collaborators;
        private readonly IGenerateWorkgroupSectionId _workgroupSectionIds;

        public CreateWorkgroupHandler(
            IWorkgroupsRepository workgroups,
            ICollaboratorsRepository collaborators,
            IGenerateWorkgroupSectionId workgroupSectionIds
        )
        {
            _workgroups = workgroups;
            _collaborators = collaborators;
            _workgroupSectionIds = workgroupSectionIds;
        }

        public void Handle(CreateWorkgroup command)
        {
            var creator = _collaborators.GetByUserId(command.CreatorUserId);
            // A null id takes the shared default, so two workgroups created without explicit ids
            // get the same section ids.
            var activeSectionId = command.ActiveSectionId ?? PredefinedSections.Defaults.ActiveSectionId;
            var completedSectionId = command.CompletedSectionId ?? PredefinedSections.Defaults.CompletedSectionId;
            var utcNow = ApplicationTime.UtcNow;
            // Both section ids and the single utcNow reading go into one PredefinedSections.Create
            // call.
            var predefinedSections = PredefinedSections.Create(new PredefinedSections.PredefinedSectionsOpts()
            {
                ActiveSectionId = activeSectionId,
                CompletedSectionId = completedSectionId
            }, utcNow);
            var workgroup = new Workgroup(
                creator,
                command.Id,
                command.Name,
                command.AvatarColor ?? WorkgroupAvatarColorSelector.Select(command.Id),
                predefinedSections
            );
            _workgroups.Save(workgroup, command);
        }
    }
}
