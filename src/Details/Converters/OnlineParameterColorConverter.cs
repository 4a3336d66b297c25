using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace ConfigurationEditor.Infrastructure.Details.Converters;

/// <summary>
/// Значения устройства на связи показываются ярко, вне связи — приглушённо.
/// </summary>
public class OnlineParameterColorConverter : IValueConverter
{
    public static readonly OnlineParameterColorConverter Instance = new();

    private static readonly IBrush OnlineBrush = new ImmutableSolidColorBrush(0xFF86AFFEu);
    private static readonly IBrush OfflineBrush = new ImmutableSolidColorBrush(0xFF8A8F99u);

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? OnlineBrush : OfflineBrush;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
