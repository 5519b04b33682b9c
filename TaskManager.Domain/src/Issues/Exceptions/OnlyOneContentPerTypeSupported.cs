/*
 * Invalid-object-state error with a fixed message allowing at most one content instance per type.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class OnlyOneContentPerTypeSupported : InvalidObjectState
{
    public OnlyOneContentPerTypeSupported()
        : base("Only one content instance per type supported")
    {
    }
}
