/*
 * Turns an image stream into a centered square JPEG no larger than 600 by 600 pixels. It decodes
 * the image with SkiaSharp, picks the largest centered square, extracts that area and shrinks it
 * to 600 by 600 when it is bigger. It then encodes the result as a JPEG at quality 90 into a
 * memory stream that starts at position 0. Input that cannot be decoded throws
 * UnsupportedImageFormatException, which the queue processor treats as a reason to drop the item.
 */
using System;
using System.IO;
using Microsoft.Extensions.Logging;
using SkiaSharp;
using TaskManager.Infrastructure.Images;

namespace TaskManager.Infrastructure.Avatars
{
    public class CropAvatarImageService : ICropAvatarImage
    {
        readonly ILogger _logger;

        /// <summary>
        /// Linear filtering with linear mipmaps gives smoother results when shrinking large crops.
        /// </summary>
        static readonly SKSamplingOptions ResizeSampling = new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear);

        readonly int maxSize = 600;

        public CropAvatarImageService(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger(typeof(CropAvatarImageService).Name);
        }

        public Stream Crop(Stream imageStream)
        {
            // Decode returns null for data it cannot recognise, and that case is turned into the
            // format exception.
            using var originalImage = SKBitmap.Decode(imageStream) ??
                                      throw new UnsupportedImageFormatException();

            using var croppedImage = new SKBitmap();

            var region = CalculateCropRegion(new SKSizeI(originalImage.Width, originalImage.Height));
            var cropRect = SKRectI.Create(region.Left, region.Top, region.Width, region.Height);

            originalImage.ExtractSubset(croppedImage, cropRect);

            // The region is square, so only the width is checked. For example, a 1920 by 1080
            // photo gives a 1080 square that is shrunk to 600, while a 400 by 500 image keeps its
            // 400 square.
            if (region.Width > maxSize)
            {
                using var resizedImage =
                    croppedImage.Resize(croppedImage.Info.WithSize(maxSize, maxSize), ResizeSampling);

                return EncodeJpeg(resizedImage);
            }

            return EncodeJpeg(croppedImage);
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it; the processor does this with a
        /// using block.
        /// </summary>
        static Stream EncodeJpeg(SKBitmap bitmap)
        {
            var memoryStream = new MemoryStream();
            using (var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
            {
                data.SaveTo(memoryStream);
            }

            // The stream is rewound so that the uploader's StreamContent sends it from the first
            // byte.
            memoryStream.Position = 0;
            return memoryStream;
        }

        CropRegion CalculateCropRegion(SKSizeI size)
        {
            int top, left, height, width;

            // For 1920 by 1080, the side is 1080, top is 0 and left is 840/2 = 420. Decimal
            // division keeps the half, and Math.Round rounds halves to even, so a 1001 by 1000
            // image gives left = round(0.5) = 0.
            if (size.Width >= size.Height)
            {
                height = width = size.Height;
                top = 0;
                left = (int)Math.Round((size.Width - width) / 2m, 0);
            }
            else
            {
                height = width = size.Width;
                top = (int)Math.Round((size.Height - height) / 2m, 0);
                left = 0;
            }

            return new CropRegion()
            {
                Top = top, Left = left, Height = height, Width = width
            };
        }

        struct CropRegion
        {
            public int Top { get; set; }
            public int Left { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}
