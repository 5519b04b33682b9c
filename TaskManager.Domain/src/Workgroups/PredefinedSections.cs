/*
 * Holds the two built-in workgroup sections, Active and Completed. They can be built only through
 * Create, since the constructor is private. Both sections take their ids from the options and
 * share the same creation time.
 */
using System;
using TaskManager.Common;

namespace TaskManager.Domain.Workgroups;

public class PredefinedSections
{
    public required WorkgroupSection Active { get; init; }
    public required WorkgroupSection Completed { get; init; }

    private PredefinedSections() { }
    
    public static PredefinedSections Create(PredefinedSectionsOpts opts, DateTime now)
    {
        return new PredefinedSections
        {
            Active = new WorkgroupSection
            {
                Id = opts.ActiveSectionId,
                Name = "Active",
                CreatedAt = now,
            },
            Completed = new WorkgroupSection
            {
                Id = opts.CompletedSectionId,
                Name = "Resolved",
                CreatedAt = now,
            },
        };
    }

    public record struct PredefinedSectionsOpts
    {
        public required Id<WorkgroupSection> ActiveSectionId { get; init; }
        public required Id<WorkgroupSection> CompletedSectionId { get; init; }
    }
    
    /// <summary>
    /// The default ids are plain strings converted to section ids. For example, Create(Defaults,
    /// now) yields sections with ids active and resolved, named Active and Resolved.
    /// </summary>
    public static readonly PredefinedSectionsOpts Defaults = new()
    {
        ActiveSectionId = "active",
        CompletedSectionId = "resolved",
    };
}
