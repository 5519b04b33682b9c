/*
 * Carries a speech command as raw bytes with its encoding and language, plus a context that can
 * name the workgroup it applies to.
 */
using TaskManager.Common;
using TaskManager.Domain.Workgroups;
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.Speech.Contract
{
    public record CreateIssueSpeechCommandRequest
    {
        public record CreateIssueSpeechContext
        {
            public Id<Workgroup>? WorkgroupId { get; set; }
        };

        public byte[] SpeechCommandBytes { get; init; }
        public string CommandAudioEncoding { get; init; }
        /// <summary>
        /// Only the language carries a Required check; the bytes and encoding are not validated
        /// here.
        /// </summary>
        [Required] public string CommandLanguage { get; set; }
        public CreateIssueSpeechContext Context { get; set; }
    }
}
