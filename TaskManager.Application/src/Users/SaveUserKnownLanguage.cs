/*
 * Command recording a language a user knows; the public constructor stamps LastUsed with
 * ApplicationTime.UtcNow when the command is created, not when it is handled.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class SaveUserKnownLanguage : Command
{
    public Id<User> UserId { get; protected set; }
    public string Language { get; protected set; }
    public DateTime LastUsed { get; protected set; }
    
    protected SaveUserKnownLanguage() { }
    
    public SaveUserKnownLanguage(Id<User> userId, string language)
    {
        UserId = userId;
        Language = language;
        LastUsed = ApplicationTime.UtcNow;
    }
}
