/*
 * Carries one image-recognition request: the uploaded image's stream, MIME type and file name,
 * plus the language passed on to recognition.
 */
using System.ComponentModel.DataAnnotations;

namespace TaskManager.Client.Api.ImagesRecognition.Model;

public record IssueFromImageRecognitionRequest
{
    [Required]
    public IssueFromImageRecognitionRequest.ImageFileData? ImageFile { get; init; }
    
    [Required]
    public string Language { get; init; }
    
    public class ImageFileData
    {
        public Stream? Data { get; init; }
        public string? MimeType { get; init; }
        public string? Name { get; init; }
    }
}
