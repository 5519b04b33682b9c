/*
 * Immutable external link entry: type, URL, external ID, creator and creation time.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;

namespace TaskManager.Domain.Issues;

public record IssueExternalLink(
    long Id,
    ExternalLinkType Type,
    string Url,
    string ExternalId,
    Id<User> CreatedByUserId,
    DateTime CreatedAt
);
