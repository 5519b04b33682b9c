using TaskManager.Common;
using TaskManager.Common.IdGeneration;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.Common;

public class EntityIdentifiersTests
{
    [Fact]
    public void Ids_from_the_flake_generator_are_unique_and_increasing()
    {
        // As Program.cs sets it up at start.
        EntityIdentifiers.SetGenerator(new FlakeIdentifierGenerator(1));

        // More than one millisecond's worth of sequence numbers, so the sequence wraps over ticks.
        var ids = new long[5000];
        for (var i = 0; i < ids.Length; i++)
            ids[i] = EntityIdentifiers.Generator.Next();

        for (var i = 1; i < ids.Length; i++)
            Assert.True(ids[i] > ids[i - 1], $"id {i} ({ids[i]}) is not above {ids[i - 1]}");
    }

    [Fact]
    public void Ids_made_on_many_threads_do_not_repeat()
    {
        var generator = new FlakeIdentifierGenerator(2);

        var ids = new System.Collections.Concurrent.ConcurrentBag<long>();
        Parallel.For(0, 8, _ =>
        {
            for (var i = 0; i < 2000; i++)
                ids.Add(generator.Next());
        });

        Assert.Equal(ids.Count, ids.Distinct().Count());
    }
}
