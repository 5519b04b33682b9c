// Stand-in for the IdGen package (not served here): only the members this program calls.
namespace IdGen;

/// <summary>
/// Bit layout of an id: timestamp, generator and sequence bits, 63 in total.
/// </summary>
public class IdStructure
{
    public IdStructure(byte timestampBits, byte generatorIdBits, byte sequenceBits)
    {
        if (timestampBits + generatorIdBits + sequenceBits != 63)
            throw new InvalidOperationException("The number of bits must total 63.");
        if (generatorIdBits > 31)
            throw new ArgumentOutOfRangeException(nameof(generatorIdBits));

        TimestampBits = timestampBits;
        GeneratorIdBits = generatorIdBits;
        SequenceBits = sequenceBits;
    }

    public byte TimestampBits { get; }
    public byte GeneratorIdBits { get; }
    public byte SequenceBits { get; }

    public int MaxGenerators => 1 << GeneratorIdBits;
    public int MaxSequenceIds => 1 << SequenceBits;
    public long MaxIntervals => 1L << TimestampBits;

    public TimeSpan WraparoundInterval(ITimeSource timeSource)
        => TimeSpan.FromTicks(timeSource.TickDuration.Ticks * MaxIntervals);

    public DateTimeOffset WraparoundDate(DateTimeOffset epoch, ITimeSource timeSource)
        => epoch.Add(WraparoundInterval(timeSource));
}
