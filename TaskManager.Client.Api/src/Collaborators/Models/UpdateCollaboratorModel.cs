/*
 * Carries a collaborator's display name, email and a list of additional emails.
 */
using System.Collections.Generic;

namespace TaskManager.Client.Api.Collaborators.Models;

public class UpdateCollaboratorModel
{
    public string       DisplayName { get; set; }
    public string       Email       { get; set; }
    public List<string> AdditionalEmails { get; set; }
}
