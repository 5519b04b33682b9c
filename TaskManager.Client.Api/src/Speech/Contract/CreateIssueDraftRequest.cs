/*
 * Request for drafting an issue from uploaded recordings; validation requires an engine, a
 * language and at least one recording file.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;
using TaskManager.Infrastructure.Recognition.Issues.Parameters;

namespace TaskManager.Client.Api.Speech.Contract
{
    public record CreateIssueDraftRequest(
        string AudioEncoding,
        [Required] RecognitionEngine RecognitionEngine,
        [Required] string RecordingLanguage,
        [MinLength(1)] IFormFile[] Recordings
    );
}
