/*
 * Models an issue description as one of two kinds, text or transcription, and each kind reports
 * its kind through ContentType. The base constructor is internal, so only types in this assembly
 * can derive from it. TextContent rejects null or whitespace text with DescriptionTextRequired.
 * TranscriptionContent accepts any text and an optional confidence. Both compare by value, and
 * equality through object also requires the same runtime type.
 */
using TaskManager.Domain.Issues.Exceptions;

namespace TaskManager.Domain.Issues
{
    public abstract class DescriptionContent
    {
        public abstract string ContentType { get; }

        internal DescriptionContent()
        {
        }
    }

    public class TextContent : DescriptionContent, IEquatable<TextContent>
    {
        public override string ContentType => "Text";
        public string Text { get; protected set; } = default!;

        /// <summary>
        /// Skips validation and leaves Text null, because default! on a string is null.
        /// </summary>
        public TextContent()
        {
        }

        public TextContent(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new DescriptionTextRequired();
            }

            Text = text;
        }

        public bool Equals(TextContent? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Text == other.Text;
        }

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

            // Because of this runtime type check, an instance of a subclass is never equal to a
            // plain TextContent, even when the text matches.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((TextContent)obj);
        }

        /// <summary>
        /// Text can be null after the parameterless constructor, so the hash falls back to 0 in
        /// that case.
        /// </summary>
        public override int GetHashCode() => Text?.GetHashCode() ?? 0;

        /// <summary>
        /// This calls the static object.Equals, which treats two nulls as equal and a single null
        /// as unequal, and otherwise calls the Equals(object) override.
        /// </summary>
        public static bool operator ==(TextContent? left, TextContent? right) => Equals(left, right);

        public static bool operator !=(TextContent? left, TextContent? right) => !Equals(left, right);
    }

    public class TranscriptionContent : DescriptionContent, IEquatable<TranscriptionContent>
    {
        public override string ContentType => "Transcription";
        public string Text { get; private set; } = default!;
        public double? Confidence { get; protected set; }

        public TranscriptionContent() { }

        /// <summary>
        /// Unlike TextContent, this constructor does no check, so empty or null text is accepted
        /// here.
        /// </summary>
        public TranscriptionContent(string rawText, double? confidence)
        {
            Text = rawText;
            Confidence = confidence;
        }

        public bool Equals(TranscriptionContent? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Nullable.Equals treats two null confidences as equal. For example, ("a", 0.9) and
            // ("a", null) are not equal, while ("a", null) and ("a", null) are.
            return Text == other.Text && Nullable.Equals(Confidence, other.Confidence);
        }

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

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((TranscriptionContent)obj);
        }

        public override int GetHashCode() => HashCode.Combine(Text, Confidence);

        public static bool operator ==(TranscriptionContent? left, TranscriptionContent? right) => Equals(left, right);

        public static bool operator !=(TranscriptionContent? left, TranscriptionContent? right) => !Equals(left, right);
    }
}
