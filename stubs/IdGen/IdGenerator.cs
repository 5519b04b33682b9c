// Stand-in for the IdGen package (not served here): only the members this program calls.
namespace IdGen;

/// <summary>
/// Makes 63-bit ids of timestamp, generator id and sequence, increasing for one generator.
/// </summary>
public class IdGenerator
{
    private readonly object _lock = new object();
    private readonly long _generatorId;
    private long _lastTick = -1;
    private long _sequence;

    public IdGenerator(int generatorId, IdGeneratorOptions options)
    {
        if (generatorId < 0 || generatorId >= options.IdStructure.MaxGenerators)
            throw new ArgumentOutOfRangeException(nameof(generatorId));

        _generatorId = generatorId;
        Options = options;
    }

    public IdGeneratorOptions Options { get; }

    public long CreateId()
    {
        var structure = Options.IdStructure;
        lock (_lock)
        {
            var tick = Options.TimeSource.GetTicks();
            if (tick < 0 || tick >= structure.MaxIntervals)
                throw new InvalidOperationException("The clock is outside the range of the id structure.");

            // When the clock goes back, this stub reuses the last tick so ids keep rising; IdGen
            // throws InvalidSystemClockException instead.
            if (tick < _lastTick)
                tick = _lastTick;

            if (tick == _lastTick)
            {
                if (++_sequence >= structure.MaxSequenceIds)
                {
                    // IdGen throws SequenceOverflowException here, not InvalidOperationException.
                    if (Options.SequenceOverflowStrategy == SequenceOverflowStrategy.Throw)
                        throw new InvalidOperationException("Sequence overflow.");

                    while (tick <= _lastTick)
                    {
                        Thread.SpinWait(100);
                        tick = Options.TimeSource.GetTicks();
                    }
                    _sequence = 0;
                }
            }
            else
            {
                _sequence = 0;
            }

            _lastTick = tick;

            return (tick << (structure.GeneratorIdBits + structure.SequenceBits))
                   | (_generatorId << structure.SequenceBits)
                   | _sequence;
        }
    }
}
