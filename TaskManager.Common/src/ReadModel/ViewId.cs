/*
 * Read-model view identifier wrapping a non-empty string, comparable with other ViewIds and with
 * plain strings by ordinal, case-sensitive equality. The constructor and Parse reject null or
 * empty text with ArgumentNullException, while the implicit conversion from string maps such text
 * to Unknown instead.
 */
using System;

namespace TaskManager.Common.ReadModel
{
    public readonly struct ViewId : IEquatable<ViewId>, IEquatable<string>
    {
        public ViewId(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            Value = value;
        }

        public string Value { get; }

        public static ViewId FromEntityId<T>(Id<T> id)
        {
            return new ViewId(id.Value);
        }

        public bool Equals(ViewId other)
        {
            return this.Value == other.Value;
        }

        public bool Equals(string other)
        {
            return this.Value == other;
        }

        /// <summary>
        /// Only a boxed ViewId can be equal here; a matching string returns false, unlike
        /// Equals(string) and the == operators.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ViewId id)
            {
                return this.Equals(id);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // default(ViewId) skips the constructor, so Value can be null. It then hashes to 0 and
            // equals only other defaults or a null string.
            if (this.Value == null)
            {
                return 0;
            }

            return this.Value.GetHashCode();
        }

        public static bool operator ==(ViewId left, ViewId right) => left.Equals(right);

        public static bool operator !=(ViewId left, ViewId right) => !left.Equals(right);

        public static bool operator ==(string left, ViewId right) => string.Equals(left, right.Value);
        public static bool operator !=(string left, ViewId right) => !string.Equals(left, right.Value);
        public static bool operator ==(ViewId left, string right) => string.Equals(left.Value, right);
        public static bool operator !=(ViewId left, string right) => !string.Equals(left.Value, right);

        public static readonly ViewId Unknown = new ViewId("<unknown>");

        /// <summary>
        /// (ViewId)"" and (ViewId)null give Unknown, whose Value is "&lt;unknown&gt;", rather than
        /// throwing.
        /// </summary>
        public static implicit operator ViewId(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Unknown;
            }
            return new ViewId(value);
        }

        public static implicit operator string(ViewId id) => id.Value;

        public static ViewId Parse(string value) => new ViewId(value);

        public override string ToString() => Value;

    }
}
