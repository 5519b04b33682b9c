/*
 * Declares a source of new workgroup section identifiers, each call yielding the next one.
 */
using TaskManager.Common;

namespace TaskManager.Domain.Workgroups {
    public interface IGenerateWorkgroupSectionId {
        Id<WorkgroupSection> GenerateNext();
    }
}
