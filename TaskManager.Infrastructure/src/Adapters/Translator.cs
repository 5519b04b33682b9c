/*
 * Converts a byte array holding SVG markup into an Avalonia IImage by loading it through SvgSource
 * into a new SvgImage.
 */
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Avalonia.Media;
using Avalonia.Svg;
using FunctionalProgramming;

namespace TaskManager.Infrastructure.Adapters;

internal sealed class Translator
{
    internal static IImage To(ImmutableArray<byte> bytes)
    {
        using var svgStream = new MemoryStream(bytes.ToArray());

        return new SvgImage
               {
                   Source =
                       SvgSource.Load(
                           svgStream)
               };
    }
}
