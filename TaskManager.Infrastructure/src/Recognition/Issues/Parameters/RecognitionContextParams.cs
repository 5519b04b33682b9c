/*
 * Carries optional context for recognition; Empty builds a new instance with no workgroup id on
 * every access.
 */
using TaskManager.Common;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Infrastructure.Recognition.Issues.Parameters;

public class RecognitionContextParams
{
    public Id<Workgroup>? WorkgroupId { get; init; }
    
    public static RecognitionContextParams Empty => new();
}
