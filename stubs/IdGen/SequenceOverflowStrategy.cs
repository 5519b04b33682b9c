// Stand-in for the IdGen package (not served here): only the members this program calls.
namespace IdGen;

/// <summary>
/// What the generator does when a tick's sequence numbers run out.
/// </summary>
public enum SequenceOverflowStrategy
{
    Throw,
    SpinWait
}
