using TaskManager.Common;
using TaskManager.Common.Exceptions;
using Xunit;

namespace TaskManager.Tests.Common;

public class AssertTests
{
    private class Issue;

    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    public void An_empty_id_throws_the_domain_exception_naming_the_argument(string value)
    {
        var exception = Xunit.Assert.Throws<ArgumentRequired>(() => new Id<Issue>(value));

        Xunit.Assert.IsAssignableFrom<IDomainAssertionException>(exception);
        Xunit.Assert.Equal("value", exception.Message);
    }

    [Fact]
    public void ArgumentBetween_takes_both_bounds_and_throws_outside_them()
    {
        TaskManager.Common.Assert.ArgumentBetween<InvalidOperation>(-1, -1, 28, "Due date shift out of range");
        TaskManager.Common.Assert.ArgumentBetween<InvalidOperation>(28, -1, 28, "Due date shift out of range");

        var exception = Xunit.Assert.Throws<InvalidOperation>(
            () => TaskManager.Common.Assert.ArgumentBetween<InvalidOperation>(29, -1, 28, "Due date shift out of range"));
        Xunit.Assert.Equal("Due date shift out of range", exception.Message);
    }
}
