// Stand-in for the IdGen package (not served here): only the members this program calls.
namespace IdGen;

public class IdGeneratorOptions
{
    public IdGeneratorOptions(IdStructure idStructure, ITimeSource timeSource, SequenceOverflowStrategy sequenceOverflowStrategy)
    {
        IdStructure = idStructure;
        TimeSource = timeSource;
        SequenceOverflowStrategy = sequenceOverflowStrategy;
    }

    public IdStructure IdStructure { get; }
    public ITimeSource TimeSource { get; }
    public SequenceOverflowStrategy SequenceOverflowStrategy { get; }
}
