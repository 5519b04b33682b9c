/*
 * Exception whose message names a language code that was not recognised.
 */
using System;

namespace TaskManager.Client.Api.Speech.Middlewares
{
    public class UnknownLanguage : Exception
    {
        public UnknownLanguage(string languageCode) : base($"Unknown language code: {languageCode}") { }
    }
}
