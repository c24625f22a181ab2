/*
 * A WPF TextBlock that shows an emoji for a monitor type name. Setting TypeName stores the name,
 * sets Text from Glyph and gives the raw name to screen readers as the automation name.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace ZendaTec;

/// <summary>
/// A glyph for a monitor type (canonical_type or type); an unknown type shows its first letters.
/// </summary>
public sealed class MonitorTypeIcon : TextBlock
{
    private string? _typeName;

    public MonitorTypeIcon()
    {
        FontSize = 20;
        FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji, Segoe UI Symbol, Segoe UI");
        TextAlignment = TextAlignment.Center;
        MinWidth = 28;
        // Goes through the setter so a new icon shows the empty-type glyph rather than blank text.
        TypeName = null;
    }

    public string? TypeName
    {
        get => _typeName;
        set
        {
            _typeName = value;
            Text = Glyph(value);
            AutomationProperties.SetName(this, value ?? "");
        }
    }

    private static string Glyph(string? typeName)
    {
        var type = typeName?.Trim().ToLowerInvariant() ?? "";
        bool Is(params string[] prefixes) => prefixes.Any(prefix => type.StartsWith(prefix, StringComparison.Ordinal));
        // Checks run in order and the first prefix match wins; an unmatched type keeps up to three
        // letters or digits upper-cased, so "my-db" gives "MYD".
        return type.Length == 0 ? "❔"
            : Is("http", "web", "keyword") ? "🌐"
            : Is("ping", "icmp") ? "📶"
            : Is("tcp", "port") ? "🔌"
            : Is("dns") ? "🧭"
            : Is("ssl", "tls", "cert") ? "🔒"
            : Is("agent", "service", "process") ? "🖥"
            : new string(type.Where(char.IsLetterOrDigit).Take(3).ToArray()).ToUpperInvariant();
    }
}
