/*
 * Invalid-operation error for refusing to delete a section that is not empty; the message names
 * the section id.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class EmptySectionRequired : InvalidOperation
{
    public EmptySectionRequired(Id<WorkgroupSection> sectionId)
        : base($"Section {sectionId} cannot be deleted because it is not empty")
    {
    }
}
