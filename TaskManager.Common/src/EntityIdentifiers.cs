/*
 * Holds a replaceable, process-wide identifier generator. The default generator returns the UTC
 * ticks elapsed since a fixed epoch and sleeps 2 ms before each reading, so successive calls are
 * spaced at least that far apart.
 */
using TaskManager.Common.IdGeneration;

namespace TaskManager.Common;

public class EntityIdentifiers
{
    private class TicksSinceEpochIdentifierGenerator : IGenerateIdentifier
    {
        public long Next()
        {
            Thread.Sleep(TimeSpan.FromMilliseconds(2));
            return (DateTime.UtcNow - new DateTime(2018, 1, 1)).Ticks;
        }
    }

    private static IGenerateIdentifier _generator = new TicksSinceEpochIdentifierGenerator();

    public static IGenerateIdentifier Generator => _generator;

    public static void SetGenerator(IGenerateIdentifier genrator)
    {
        if (genrator == null) throw new ArgumentNullException(nameof(genrator));

        _generator = genrator;
    }
}
