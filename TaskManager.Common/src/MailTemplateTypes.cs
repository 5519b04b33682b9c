/*
 * Names of the two mail template kinds, stored as lowercase strings.
 */
namespace TaskManager.Common;

public static class MailTemplateTypes
{
    public static readonly string Collaborator = "collaborator";
    public static readonly string Requester = "requester";
}
