namespace TaskManager.Application.Attachments;
public interface IThumbnailGeneratorService
{
  /// <summary>
  /// Generates a thumbnail image based on the requested size.
  /// </summary>
  /// <param name="sourcePath">Source image file path.</param>
  /// <param name="thumbnailPath">Destination file path to write thumbnail into.</param>
  /// <param name="requestedSize">Requested thumbnail size.</param>
  bool GenerateThumbnail(string sourcePath, string thumbnailPath, ImageSize requestedSize);
}
