/*
 * Writes a PNG thumbnail of an image file with SkiaSharp. The allowed-size provider first maps the
 * requested size to a target box, and GetNewSize then scales the source dimensions to fit it.
 * Failures of any kind are logged as warnings and reported as false instead of being thrown.
 */
using Microsoft.Extensions.Logging;
using SkiaSharp;
using TaskManager.Application.Attachments;
using TaskManager.Infrastructure.Images;

namespace TaskManager.Infrastructure.Attachments;

public class ThumbnailGeneratorService : IThumbnailGeneratorService
{
    private static readonly SKSamplingOptions ResizeSampling = new(SKFilterMode.Linear, SKMipmapMode.Linear);

    private readonly IProvideAllowedThumbnailSize _allowedThumbnailSizeProvider;
    private readonly ILogger _logger;

    public ThumbnailGeneratorService(ILoggerFactory loggerFactory, IProvideAllowedThumbnailSize allowedThumbnailSizeProvider)
    {
        _allowedThumbnailSizeProvider = allowedThumbnailSizeProvider;
        _logger = loggerFactory.CreateLogger(nameof(ThumbnailGeneratorService));
    }

    public bool GenerateThumbnail(string sourcePath, string thumbnailPath, ImageSize requestedSize)
    {
        // An existing thumbnail file counts as success whatever size was requested, so nothing is
        // regenerated.
        if (File.Exists(thumbnailPath))
        {
            return true;
        }

        var size = _allowedThumbnailSizeProvider.ProvideAllowedSize(requestedSize);
        if (size is null)
        {
            return false;
        }

        try
        {
#pragma warning disable CA1416 // Validate platform compatibility
#pragma warning disable CA1416 // Validate platform compatibility
            using var codec = SKBitmap.Decode(sourcePath);
            // A file that SkiaSharp cannot decode yields null; the exception thrown here is caught
            // below and reported as false.
            if (codec is null)
            {
                throw new UnsupportedImageFormatException();
            }

            var thumbnailSize =
                GetNewSize(size, new SKSizeI(codec.Width, codec.Height));
            using var transformedBitmap = codec.Resize(codec.Info.WithSize(thumbnailSize), ResizeSampling);
            using var data = transformedBitmap.Encode(SKEncodedImageFormat.Png, 100);
            using var dataStream = File.Create(thumbnailPath);
            data.SaveTo(dataStream);
#pragma warning restore CA1416 // Validate platform compatibility
#pragma warning restore CA1416 // Validate platform compatibility
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, $"Thumbnail generation failed. Source: '{sourcePath}'. Destination: '{thumbnailPath}'");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Images smaller than the box on both sides keep their size, and squares become a square of
    /// the box's shorter side. Otherwise one side is scaled to the box and the other keeps the
    /// aspect ratio, truncated to int. For a 120x90 box, 100x80 stays as it is, 500x500 gives
    /// 90x90, 800x600 gives 120x90, 300x60 gives 120x24 and 100x200 gives 45x90.
    /// </summary>
    private SKSizeI GetNewSize(ImageSize thumbnailSize, SKSizeI originalSize)
    {
        decimal tw = thumbnailSize.Width;
        decimal th = thumbnailSize.Height;
        decimal iw = originalSize.Width;
        decimal ih = originalSize.Height;

        decimal minimumWidth = tw;
        decimal minimumHeight = th;
        if (iw < minimumWidth && ih < minimumHeight)
        {
            return originalSize;
        }

        if (iw == ih)
        {
            int size = (int)Math.Min(minimumWidth, minimumHeight);
            return new SKSizeI(size, size);
        }

        if (iw > minimumWidth && ih > minimumHeight)
        {
            // The shorter image side is scaled to the box's shorter side, so the longer side may
            // exceed the box: 1000x400 gives a ratio of 90/400 = 0.225 and a size of 225x90.
            var ratio = Math.Min(minimumWidth, minimumHeight) / Math.Min(iw, ih);
            var height = ih * ratio;
            return new SKSizeI((int)(iw * ratio), (int)height);
        }

        if (iw > minimumWidth)
        {
            var ratio = minimumWidth / iw;
            var newWidth = iw * ratio;
            var height = ih * ratio;
            return new SKSizeI((int)newWidth, (int)height);
        }

        var ratioConstant = minimumHeight / ih;
        var newHeight = ih*ratioConstant;
        var width = iw*ratioConstant;
        return new SKSizeI((int)width, (int)newHeight);
    }
}
