/*
 * Composes the view id of a cycle activation from an issue id and a cycle occurrence id.
 */
using TaskManager.Common.ReadModel;

namespace TaskManager.ReadModel.CycleActivations;

public static class CycleActivationViewId
{
    public static ViewId BuildViewId(string issueId, string cycleOccurrenceId)
    {
        // For example, issue "i1" with occurrence "o2" gives "ca:i1:o2".
        return new ViewId($"ca:{issueId}:{cycleOccurrenceId}");
    }
}
