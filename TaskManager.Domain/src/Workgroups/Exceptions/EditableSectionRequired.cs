/*
 * Thrown by SetCustomSectionName when the section is not editable, such as a predefined or deleted
 * one.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class EditableSectionRequired : InvalidOperation
{
    public EditableSectionRequired(Id<WorkgroupSection> sectionId)
        : base($"Section {sectionId} is not editable")
    {
    }
}
