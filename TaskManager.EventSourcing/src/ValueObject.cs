/*
 * Base for types compared by value: two instances are equal when they have the same runtime type
 * and their components match in order, and the hash folds the same components. The operators treat
 * two nulls as equal and one null as unequal.
 */
namespace TaskManager.EventSourcing
{
    public abstract class ValueObject
    {
        protected abstract IEnumerable<object> GetEqualityComponents();

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (GetType() != obj.GetType())
            {
                return false;
            }

            var other = (ValueObject)obj;

            return GetEqualityComponents().SequenceEqual(other.GetEqualityComponents());
        }

        public override int GetHashCode()
        {
            return GetEqualityComponents()
               .Aggregate(
                    1,
                    (current, obj) =>
                    {
                        // Example: components (2, null) give (1 × 23 + 2) × 23 + 0 = 575, so
                        // component order changes the hash.
                        return current * 23 + (obj?.GetHashCode() ?? 0);
                    });
        }

        public static bool operator ==(ValueObject a, ValueObject b)
        {
            if (a is null && b is null)
            {
                return true;
            }

            if (a is null || b is null)
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator !=(ValueObject a, ValueObject b)
        {
            return !(a == b);
        }
    }
}
