/*
 * Maps a requested ImageSize to an allowed one, and exposes the allowed set and a default.
 */
namespace TaskManager.Application.Attachments;
public interface IProvideAllowedThumbnailSize
{
  ImageSize ProvideAllowedSize(ImageSize imageSize);
  IEnumerable<ImageSize> AllowedSizes { get; }
  ImageSize DefaultSize { get; }
}
