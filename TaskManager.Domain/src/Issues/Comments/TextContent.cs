/*
 * Text part of a comment. The constructor throws CommentTextRequired for null, empty or
 * whitespace-only text, while the parameterless constructor leaves Text null.
 */
using TaskManager.Domain.Issues.Exceptions;

namespace TaskManager.Domain.Issues.Comments
{
    public class TextContent : CommentContent
    {
        public override string ContentType => "Text";
        public string Text { get; protected set; } = default!;

        public TextContent()
        {
        }

        public TextContent(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new CommentTextRequired();
            }

            Text = text;
        }
    }
}
