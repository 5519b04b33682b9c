/*
 * Pairs a language with the time a user last used it.
 */
using System;

namespace TaskManager.ReadModel.Users.Dto;

public class UserKnownLanguage
{
    public string Language { get; set; }
    public DateTime LastUsed { get; set; }
}
