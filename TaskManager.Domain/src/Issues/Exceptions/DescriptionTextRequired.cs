/*
 * Invalid-object-state error taking no arguments, with its message text fixed in the constructor.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Issues.Exceptions;

public class DescriptionTextRequired : InvalidObjectState
{
    public DescriptionTextRequired()
        : base("Comment text required")
    {
    }
}
