/*
 * Wraps a stream name string; the implicit conversion and ToString both return it unchanged, and
 * null for a default StreamName.
 */
namespace TaskManager.EventSourcing.StreamsSubscriptions
{
    public readonly struct StreamName
    {
        private readonly string _value;

        public StreamName(string value)
        {
            _value = value;
        }

        public static implicit operator string(StreamName item)
        {
            return item._value;
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
