/*
 * Checks that Assert.ArgumentBetween accepts values equal to either bound and, one past the upper
 * bound (29 against 28), throws the requested exception type carrying the given message.
 */
using TaskManager.Common.Exceptions;
using Xunit;

namespace TaskManager.Tests.Common;

public class AssertTests
{
    [Fact]
    public void ArgumentBetween_TakesBothBounds_AndThrowsOutsideThem()
    {
        TaskManager.Common.Assert.ArgumentBetween<InvalidOperation>(-1, -1, 28, "Due date shift out of range");
        TaskManager.Common.Assert.ArgumentBetween<InvalidOperation>(28, -1, 28, "Due date shift out of range");

        var exception = Xunit.Assert.Throws<InvalidOperation>(
            () => TaskManager.Common.Assert.ArgumentBetween<InvalidOperation>(29, -1, 28, "Due date shift out of range"));
        Xunit.Assert.Equal("Due date shift out of range", exception.Message);
    }
}
