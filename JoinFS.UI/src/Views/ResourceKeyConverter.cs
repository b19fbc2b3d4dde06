using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace JoinFS.UI.Views;

/// <summary>
/// Turns a resource key (such as a nav item's IconKey) into the application resource of that name,
/// for the current theme; null when there is none.
/// </summary>
public sealed class ResourceKeyConverter : IValueConverter
{
    public static readonly ResourceKeyConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var app = Application.Current;
        if (value is not string key || app is null)
            return null;
        return app.TryGetResource(key, app.ActualThemeVariant, out var resource) ? resource : null;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
