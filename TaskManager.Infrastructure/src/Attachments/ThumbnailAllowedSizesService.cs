/*
 * Picks a thumbnail size from two fixed options, 120x90 (the default) and 267x200.
 */
using TaskManager.Application.Attachments;

namespace TaskManager.Infrastructure.Attachments;

public class ThumbnailAllowedSizesService : IProvideAllowedThumbnailSize
{
    private static readonly ImageSize DefaultThumbnailSize = new(120, 90);
    private static readonly IList<ImageSize> AllowedThumbnailsSizes = new List<ImageSize>
    {
        DefaultThumbnailSize,
        new (267, 200)
    };

    /// <summary>
    /// Returns the allowed size with the greatest height that is not above the requested height,
    /// ignores width, and never returns null. A requested height of 250 gives 267x200, 150 gives
    /// 120x90, and 50 or a null request gives the default.
    /// </summary>
    public ImageSize? ProvideAllowedSize(ImageSize? imageSize)
    {
        if (imageSize is null)
        {
            return DefaultThumbnailSize;
        }

        var size = AllowedSizes.Where(x => x.Height <= imageSize.Height)
            .OrderByDescending(x => x.Height)
            .FirstOrDefault();

        return size ?? DefaultThumbnailSize;
    }

    public IEnumerable<ImageSize> AllowedSizes => AllowedThumbnailsSizes;
    public ImageSize DefaultSize => DefaultThumbnailSize;
}
