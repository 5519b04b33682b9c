namespace TaskManager.Domain.Issues.Comments
{
    /// <summary>
    /// A mention inside a comment's text: the text shown, what kind of thing it points at and that
    /// thing's id.
    /// </summary>
    public class CommentMention
    {
        public string MentionedText { get; protected set; } = default!;
        public CommentMentionType MentionedType { get; protected set; } = default!;
        public string MentionedId { get; protected set; } = default!;

        protected CommentMention()
        {
        }

        public CommentMention(string mentionedText, CommentMentionType mentionedType, string mentionedId)
        {
            MentionedText = mentionedText;
            MentionedType = mentionedType;
            MentionedId = mentionedId;
        }
    }
}
