/*
 * External sources an issue can link to. Slack has the implicit value zero.
 */
namespace TaskManager.Domain.Issues;

public enum ExternalLinkType
{
    Slack,
    Gmail,
}
