/*
 * An issue attachment's id, name, thumbnail flag, author, extension, optional size and upload
 * state. The public constructor passes name to Assert.NotEmpty before any property is set. The
 * protected parameterless constructor performs no check.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues
{
    public class Attachment
    {
        public long Id { get; protected set; }
        /// <summary>
        /// Required members are not covered by the public constructor, so callers must also set
        /// AuthorUserId, Extension, Size and Uploaded in an object initializer or the code will not
        /// compile.
        /// </summary>
        public required Id<User> AuthorUserId { get; init; }
        public string Name { get; protected set; }
        public bool ThumbnailAvailable { get; protected set; }
        public required string Extension { get; init; }
        public required long? Size { get; init; }
        /// <summary>
        /// Uploaded has a public setter, so it can change after the object is built, unlike the
        /// other properties.
        /// </summary>
        public required bool Uploaded { get; set; }

        protected Attachment()
        {
        }

        public Attachment(long attachmentId, string name, bool thumbnailAvailable)
        {
            Assert.NotEmpty<ArgumentRequired>(name, nameof(name));

            Id = attachmentId;
            Name = name;
            ThumbnailAvailable = thumbnailAvailable;
        }
    }
}
