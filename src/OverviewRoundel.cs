/*
 * Builds a frozen image of three concentric filled circles whose colours depend on the locale,
 * with a fallback palette for any other locale.
 */
using System.Windows;
using System.Windows.Media;

namespace ZendaTec;

internal static class OverviewRoundel
{
    internal static DrawingImage Create(string locale)
    {
        var colors = locale switch
        {
            LocalizationService.FrenchFrance => new[] { "#ED2939", "#FFFFFF", "#002395" },
            LocalizationService.SpanishSpain => new[] { "#C60B1E", "#FFC400", "#C60B1E" },
            LocalizationService.GermanGermany => new[] { "#FFCE00", "#DD0000", "#000000" },
            _ => new[] { "#1D4ED8", "#FFFFFF", "#DC2626" }
        };
        var radii = new[] { 128.0, 85.0, 43.0 };
        var group = new DrawingGroup();
        // The largest circle is drawn first, so each smaller one paints over its centre and leaves
        // a ring of the earlier colour; radius 128 around centre 128 spans 0 to 256.
        for (var index = 0; index < 3; index++)
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colors[index]));
            group.Children.Add(new GeometryDrawing(brush, null,
                new EllipseGeometry(new Point(128, 128), radii[index], radii[index])));
        }
        group.Freeze();
        var image = new DrawingImage(group);
        image.Freeze();
        return image;
    }
}
