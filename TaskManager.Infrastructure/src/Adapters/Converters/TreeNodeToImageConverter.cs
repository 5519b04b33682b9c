/*
 * Chooses the icon for a row of the task tree: a task node gets the task image, a program link
 * gets the broken-link image when its error title is non-empty and the plain link image otherwise,
 * and any other value gets null.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Globalization;
using TaskManager.Infrastructure.Adapters.ViewModels;

namespace TaskManager.Infrastructure.Adapters.Converters;

internal class TreeNodeToImageConverter : IValueConverter
{
    public required IImage TaskImageSource { get; set; }

    public required IImage ProgramLinkImageSource { get; set; }

    public required IImage BrokenProgramLinkImageSource { get; set; }

    public object? Convert(object? value, Type targetType,
        object? parameter, CultureInfo culture)
    {
        return value switch
        {
            TaskNodeViewModel => TaskImageSource,
            ProgramLinkNodeViewModel { ErrorTitle: var e } => string.IsNullOrEmpty(e) ? ProgramLinkImageSource : BrokenProgramLinkImageSource,
            _ => null
        };
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
