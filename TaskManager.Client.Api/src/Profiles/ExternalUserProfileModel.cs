/*
 * Adds an IsNewUser flag to the user profile model.
 */
namespace TaskManager.Client.Api.Profiles;

public class ExternalUserProfileModel : UserProfileModel
{
    public bool IsNewUser { get; set; }
}
