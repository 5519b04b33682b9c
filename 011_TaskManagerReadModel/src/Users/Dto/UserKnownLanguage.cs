namespace TaskManager.ReadModel.Users.Dto;

/// <summary>
/// Both fields are nullable as stored in the view.
/// </summary>
public class UserKnownLanguage
{
    public string? Language { get; set; }
    public long? LastUsed { get; set; }
}
