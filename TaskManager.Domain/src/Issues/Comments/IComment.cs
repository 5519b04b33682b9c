/*
 * Read view of an issue comment: its author, creation time, content parts and attachments.
 */
using System;
using System.Collections.Generic;
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues.Comments;

public interface IComment
{
    Id<User> AuthorUserId { get; }
    DateTime DateCreated { get; }
    IReadOnlyCollection<CommentContent> Contents { get; }
    Id<Comment> Id { get; }
    /// <summary>
    /// Attachments are referenced by plain long ids, not the typed Id wrapper.
    /// </summary>
    IReadOnlyCollection<long> AttachmentsIds { get; }
}
