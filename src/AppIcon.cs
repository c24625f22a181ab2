/*
 * Shows a bold, centred glyph in a colour chosen by Kind. Setting Kind rewrites the text, the
 * brush and the automation name together.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZendaTec;

/// <summary>
/// A coloured glyph for an alert's state: critical, warning, acknowledged, snoozed, closed, or
/// null for none.
/// </summary>
public sealed class AppIcon : TextBlock
{
    private string? _kind;

    public AppIcon()
    {
        FontSize = 15;
        FontWeight = FontWeights.Bold;
        FontFamily = new FontFamily("Segoe UI Symbol, Segoe UI");
        HorizontalAlignment = HorizontalAlignment.Center;
        VerticalAlignment = VerticalAlignment.Center;
        // Running the setter here makes a new icon start blank, with the grey brush and an empty
        // automation name.
        Kind = null;
    }

    public string? Kind
    {
        get => _kind;
        set
        {
            _kind = value;
            // The match ignores case and surrounding spaces, but _kind keeps the raw value. An
            // unknown kind gives an empty glyph.
            var (glyph, colour) = value?.Trim().ToLowerInvariant() switch
            {
                "critical" => ("!", "#DC3545"),
                "warning" => ("⚠", "#B8860B"),
                "acknowledged" => ("✓", "#0D6EFD"),
                "snoozed" => ("⏸", "#6C757D"),
                "closed" => ("✔", "#198754"),
                _ => ("", "#6C757D")
            };
            Text = glyph;
            Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colour));
            // Screen readers get the raw kind string, or an empty name when the kind is null.
            AutomationProperties.SetName(this, value ?? "");
        }
    }
}
