/*
 * Value type for a user alias. Parse accepts only strings of up to 100 characters made of
 * lowercase letters and digits in dot-separated groups, and TryParse turns any failure into false.
 * Equality, hashing and ordering all use the raw string, compared ordinally.
 */
using System.Text.RegularExpressions;
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Users
{
    public partial class UserAlias : IEquatable<UserAlias>, IComparable<UserAlias>
    {
        /// <summary>
        /// A const of a reference type can only be null, so None is a named null.
        /// </summary>
        public const UserAlias? None = null;

        public const int MaxLength = 100;

        /// <summary>
        /// One or more groups of a-z and 0-9 joined by single dots, with no leading, trailing or
        /// doubled dot: "ann.lee2" passes, while "ann..lee", ".ann" and "Ann" fail.
        /// </summary>
        [GeneratedRegex("^[a-z0-9]+(\\.[a-z0-9]+)*$")]
        private static partial Regex MyRegex();

        private static readonly Regex _aliasRegex = MyRegex();

        private readonly string _value;

        protected UserAlias(string value)
        {
            _value = value;
        }

        public static UserAlias Parse(string value)
        {
            Assert.ArgumentNotNull(value);

            Assert.True<AliasLengthExceeded>(value.Length <= MaxLength, MaxLength);
            Assert.True<InvalidAlias>(IsValid(value), value);

            return new UserAlias(value);
        }

        /// <summary>
        /// Any exception from Parse, including its null check, gives false with a null alias.
        /// </summary>
        public static bool TryParse(string? value, out UserAlias? alias)
        {
            try
            {
                alias = Parse(value!);
                return true;
            }
            catch
            {
                alias = null;
                return false;
            }
        }

        /// <summary>
        /// Checks only the pattern; Parse alone enforces the length limit.
        /// </summary>
        public static bool IsValid(string? value) => value != null && _aliasRegex.IsMatch(value);

        public override string ToString() => _value;

        public bool Equals(UserAlias? other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return _value == other._value;
        }

        /// <summary>
        /// A null other compares against null, which string.Compare orders before any string, so a
        /// non-null alias is greater.
        /// </summary>
        public int CompareTo(UserAlias? other) => string.Compare(_value, other?._value, StringComparison.Ordinal);

        public override int GetHashCode() => HashCode.Combine(_value);

        /// <summary>
        /// Goes through static object.Equals, which treats two nulls as equal and otherwise calls
        /// the overridden Equals.
        /// </summary>
        public static bool operator ==(UserAlias? x, UserAlias? y) => Equals(x, y);

        public static bool operator !=(UserAlias? x, UserAlias? y) => !Equals(x, y);

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type match is required, so an instance of a derived type never equals a
            // base one here.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((UserAlias)obj);
        }
    }
}
