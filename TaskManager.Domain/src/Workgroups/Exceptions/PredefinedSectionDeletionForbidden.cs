/*
 * Thrown by DeleteCustomSection when the section is the workgroup's current active or completed
 * section; the message names the id.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Workgroups.Exceptions;

public class PredefinedSectionDeletionForbidden : InvalidOperation
{
    public PredefinedSectionDeletionForbidden(Id<WorkgroupSection> sectionId)
        : base($"Section {sectionId} is predefined and cannot be deleted")
    {
    }
}
