/*
 * Keeps one process-wide interface language, chosen from four fixed codes, and converts resource
 * keys or already displayed text into it. A singleton service restores the last choice from a JSON
 * file under local application data. Each apply sets the thread and default cultures, and raises
 * property-change and language-change events only when the code actually changes. Free text is
 * translated by exact catalogue lookup, then by regex patterns built once from every culture's
 * version of each template key, then line by line, then by a heading before a colon. Markup
 * bindings, short static helpers and a visual-tree walker all go through the same singleton.
 */
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace ZendaTec;

/// <summary>
/// Holds the supported interface languages and translates resource keys and
/// known text into the active language.
/// </summary>
public sealed class LocalizationService : INotifyPropertyChanged
{
    public const string EnglishUnitedKingdom = "en_GB";
    public const string FrenchFrance = "fr_FR";
    public const string SpanishSpain = "es_ES";
    public const string GermanGermany = "de_DE";

    /// <summary>
    /// Resolves the named resource set in this assembly; both key lookups and template building
    /// read from it.
    /// </summary>
    private static readonly ResourceManager ResourceManager = new(
        "ZendaTec.Resources.Strings",
        typeof(LocalizationService).Assembly);

    /// <summary>
    /// Ignoring case lets any casing of the four constants index this map. BuildTemplatePatterns
    /// walks its keys to give each culture's template an order number.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, CultureInfo> Cultures =
        new Dictionary<string, CultureInfo>(StringComparer.OrdinalIgnoreCase)
        {
            [EnglishUnitedKingdom] = CultureInfo.GetCultureInfo("en-GB"),
            [FrenchFrance] = CultureInfo.GetCultureInfo("fr-FR"),
            [SpanishSpain] = CultureInfo.GetCultureInfo("es-ES"),
            [GermanGermany] = CultureInfo.GetCultureInfo("de-DE")
        };

    /// <summary>
    /// Holds one pattern per template key per culture whose resource is not blank. It is filled
    /// once in the constructor and only read afterwards.
    /// </summary>
    private readonly List<TemplatePattern> _templatePatterns = new();
    /// <summary>
    /// Every later assignment passes through Normalise, which returns only the four constants, so
    /// Cultures[_currentCode] cannot miss.
    /// </summary>
    private string _currentCode = EnglishUnitedKingdom;

    /// <summary>
    /// The constructor is private, so the indexer, helpers, markup extension and tree walker all
    /// share this one state.
    /// </summary>
    public static LocalizationService Instance { get; } = new();

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? LanguageChanged;

    public IReadOnlyList<LanguageChoice> SupportedLanguages { get; } = new List<LanguageChoice>
    {
        new(EnglishUnitedKingdom, "English (United Kingdom)"),
        new(FrenchFrance, "Français (France)"),
        new(SpanishSpain, "Español (España)"),
        new(GermanGermany, "Deutsch (Deutschland)")
    };

    /// <summary>
    /// Incremented each time the active language changes.
    /// </summary>
    public long Revision { get; private set; }

    public string CurrentCode => _currentCode;

    public CultureInfo CurrentCulture => Cultures[_currentCode];

    /// <summary>
    /// LocExtension bindings use "[key]" paths that read this indexer, so a change notification for
    /// "Item[]" makes them fetch the value again.
    /// </summary>
    public string this[string key] => Get(key);

    private LocalizationService()
    {
        BuildTemplatePatterns();
    }

    /// <summary>
    /// Trims the value, turns hyphens into underscores and lowercases it, so "FR-fr" becomes
    /// "fr_fr" and maps to FrenchFrance. Null, blank or unrecognised input such as "it" yields
    /// English.
    /// </summary>
    public static string Normalise(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return EnglishUnitedKingdom;
        }

        var normalised = value.Trim().Replace('-', '_').ToLowerInvariant();
        return normalised switch
        {
            "en" or "en_gb" or "en_uk" => EnglishUnitedKingdom,
            "fr" or "fr_fr" => FrenchFrance,
            "es" or "es_es" => SpanishSpain,
            "de" or "de_de" => GermanGermany,
            _ => EnglishUnitedKingdom
        };
    }

    /// <summary>
    /// A missing file, unreadable JSON or a null result all leave English in place.
    /// </summary>
    public void InitialiseFromCache()
    {
        var code = EnglishUnitedKingdom;
        try
        {
            if (File.Exists(CachePath))
            {
                var cached = JsonSerializer.Deserialize<LanguageCache>(File.ReadAllText(CachePath));
                code = Normalise(cached?.CatalogueCode);
            }
        }
        catch
        {
            code = EnglishUnitedKingdom;
        }

        // persist is false so the file just read is not rewritten, and notify is false so no
        // events fire. Revision still increments if the cached code differs from English.
        Apply(code, false, notify: false);
    }

    /// <summary>
    /// Applies the interface language and, by default, stores the choice in the
    /// local cache for the next launch. It returns true only when the
    /// active language changed.
    /// </summary>
    public bool Apply(string? code, bool persist = true)
        => Apply(Normalise(code), persist, notify: true);

    private bool Apply(string code, bool persist, bool notify)
    {
        code = Normalise(code);
        // Compared before assigning. Reapplying the same code returns false, yet it still resets
        // the cultures and still writes the cache when persist is set.
        var changed = !string.Equals(_currentCode, code, StringComparison.OrdinalIgnoreCase);
        if (changed)
        {
            Revision++;
        }

        _currentCode = code;
        var culture = Cultures[code];
        // The default-thread settings affect threads created later, and the current-thread
        // settings affect the caller's thread.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        System.Threading.Thread.CurrentThread.CurrentUICulture = culture;

        if (persist)
        {
            // Write failures are swallowed. The language stays applied in memory but may not
            // survive a restart.
            try
            {
                // The folder is created first because WriteAllText does not create missing
                // directories.
                var directory = Path.GetDirectoryName(CachePath);
                if (!string.IsNullOrWhiteSpace(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllText(CachePath, JsonSerializer.Serialize(
                    new LanguageCache { CatalogueCode = code },
                    new JsonSerializerOptions { WriteIndented = true }));
            }
            catch
            {
            }
        }

        // Only the public overload passes notify as true, so startup initialisation is silent.
        if (changed && notify)
        {
            // Raising the indexer refreshes every binding to a translated key.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentCode)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentCulture)));
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }

        return changed;
    }

    /// <summary>
    /// Looks up the active culture first, then en-GB, then returns the key itself. A key with no
    /// resource, such as "Foo", comes back as "Foo", and a blank key gives an empty string.
    /// </summary>
    public string Get(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return string.Empty;
        }

        var value = ResourceManager.GetString(key, CurrentCulture);
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        value = ResourceManager.GetString(key, Cultures[EnglishUnitedKingdom]);
        return string.IsNullOrWhiteSpace(value) ? key : value;
    }

    /// <summary>
    /// Arguments are formatted with the active culture into the translated format string. A
    /// malformed resource string raises FormatException here, because only TranslateDynamic catches
    /// it.
    /// </summary>
    public string Format(string key, params object?[] args)
        => string.Format(CurrentCulture, Get(key), args);

    /// <summary>
    /// Converts known text, whole or built from a template, into the selected
    /// language. Unknown text is returned unchanged.
    /// </summary>
    public string TranslateDynamic(string? text)
    {
        // Null becomes empty, and whitespace-only text is returned unchanged.
        if (string.IsNullOrWhiteSpace(text))
        {
            return text ?? string.Empty;
        }

        // When the catalogue maps the whole text to a key, that key's translation wins over every
        // template.
        if (LocalizationCatalog.TryGetKey(text, out var exactKey))
        {
            return Get(exactKey);
        }

        // Text already in the current language stays as it is. Otherwise the
        // matching template from another language with the most literal text wins.
        foreach (var pattern in _templatePatterns)
        {
            // A match against a template in the active language means the text is already
            // translated, so it is not reformatted.
            if (string.Equals(pattern.SourceCode, CurrentCode, StringComparison.OrdinalIgnoreCase) &&
                pattern.TryMatch(text, out _))
            {
                return text;
            }
        }

        // Suppose the English template is "Saved {0} files" and the French one is "{0} fichiers
        // enregistrés". With English active, "3 fichiers enregistrés" matches the French pattern
        // and captures "3", giving "Saved 3 files". More literal text means a more specific
        // template, and SourceOrder breaks ties.
        var match = _templatePatterns
            .Where(pattern => !string.Equals(pattern.SourceCode, CurrentCode, StringComparison.OrdinalIgnoreCase))
            .Select(pattern =>
            {
                if (!pattern.TryMatch(text, out var values))
                {
                    return null;
                }
                return new TemplateMatch(pattern, values);
            })
            .Where(candidate => candidate is not null)
            .OrderByDescending(candidate => candidate!.Pattern.LiteralLength)
            .ThenBy(candidate => candidate!.Pattern.SourceOrder)
            .FirstOrDefault();

        if (match is not null)
        {
            try
            {
                // Values sit at their placeholder indices, so a translated template may place the
                // arguments in a different order.
                return string.Format(CurrentCulture, Get(match.Pattern.Key), match.Values);
            }
            catch (FormatException)
            {
                // A malformed translated template falls back to the original text.
                return text;
            }
        }

        // Each line is translated recursively after CRLF becomes LF, and the lines are rejoined
        // with Environment.NewLine. The result is used only if something changed; otherwise the
        // original line endings are kept and the heading rule still runs.
        if (text.Contains('\n'))
        {
            var lines = text.Replace("\r\n", "\n", StringComparison.Ordinal)
                .Split('\n')
                .Select(TranslateDynamic)
                .ToArray();
            var translated = string.Join(Environment.NewLine, lines);
            if (!string.Equals(translated, text, StringComparison.Ordinal))
            {
                return translated;
            }
        }

        // Text of the form "heading: value" keeps the value and translates a
        // known heading.
        var colon = text.IndexOf(':');
        // The colon must come after index 0 and before index 80. The heading is trimmed for lookup
        // and everything from the colon on is kept verbatim, so "Status: ready" becomes the
        // translated "Status" plus ": ready".
        if (colon > 0 && colon < 80 && LocalizationCatalog.TryGetKey(text[..colon].Trim(), out var headingKey))
        {
            return Get(headingKey) + text[colon..];
        }

        return text;
    }

    /// <summary>
    /// Returns the trimmed server value when one is present; otherwise the
    /// localised text for the given key.
    /// </summary>
    public string TranslateServerOrLocal(string? serverValue, string localKey)
    {
        // A server value that is only whitespace counts as absent and falls back to the local key.
        if (!string.IsNullOrWhiteSpace(serverValue))
        {
            return serverValue.Trim();
        }
        return Get(localKey);
    }

    /// <summary>
    /// Patterns are built in key order, then culture order.
    /// </summary>
    private void BuildTemplatePatterns()
    {
        var sourceOrder = 0;
        foreach (var key in LocalizationCatalog.TemplateKeys)
        {
            foreach (var code in Cultures.Keys)
            {
                var template = ResourceManager.GetString(key, Cultures[code]);
                if (!string.IsNullOrWhiteSpace(template))
                {
                    _templatePatterns.Add(new TemplatePattern(key, template, code, sourceOrder));
                }
                // The counter advances even when a culture's template is blank, so order numbers
                // follow key-then-culture position with gaps.
                sourceOrder++;
            }
        }
    }

    /// <summary>
    /// Rebuilt on every access from the per-user local application data folder.
    /// </summary>
    private static string CachePath
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZendaTec", "language.json");

    private sealed class LanguageCache
    {
        /// <summary>
        /// Defaults to English when the JSON has no such property.
        /// </summary>
        public string CatalogueCode { get; set; } = EnglishUnitedKingdom;
    }

    private sealed record TemplateMatch(TemplatePattern Pattern, object?[] Values);

    /// <summary>
    /// Turns one format template into a regex that recognises text produced from it and recovers
    /// the argument values.
    /// </summary>
    private sealed class TemplatePattern
    {
        private readonly Regex _regex;
        private readonly int[] _captureOrder;

        public string Key { get; }
        public string SourceCode { get; }
        public int SourceOrder { get; }
        public int LiteralLength { get; }

        public TemplatePattern(string key, string template, string sourceCode, int sourceOrder)
        {
            Key = key;
            SourceCode = sourceCode;
            SourceOrder = sourceOrder;

            // Matches {n} placeholders, including ones with a format or alignment such as {0:N2}.
            // _captureOrder records each placeholder's index in the order they appear.
            var matches = Regex.Matches(template, @"\{(\d+)(?:[^}]*)\}");
            _captureOrder = matches
                .Select(m => int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture))
                .ToArray();
            // For "Page {0} of {1}" this is 15 - 6 = 9 characters of literal text, used for
            // ranking matches.
            LiteralLength = template.Length - matches.Sum(m => m.Length);

            var pattern = new System.Text.StringBuilder("^");
            var last = 0;
            foreach (Match match in matches)
            {
                // Literal segments are escaped and each placeholder becomes a lazy group. The
                // anchors force the whole text to match, and Singleline lets a capture span
                // newlines.
                pattern.Append(Regex.Escape(template[last..match.Index]));
                pattern.Append("(.+?)");
                last = match.Index + match.Length;
            }
            pattern.Append(Regex.Escape(template[last..]));
            pattern.Append('$');
            _regex = new Regex(pattern.ToString(), RegexOptions.Singleline | RegexOptions.CultureInvariant);
        }

        public bool TryMatch(string value, out object?[] captures)
        {
            captures = Array.Empty<object?>();
            var match = _regex.Match(value);
            if (!match.Success)
            {
                return false;
            }

            // The array is sized to the highest index plus one so that positions line up with
            // string.Format indices. For "{1} by {0}" the order is [1,0], so regex group 1 lands
            // in captures[1]. Indices that never appear stay null, and a repeated index keeps its
            // last capture.
            var highest = _captureOrder.Length == 0 ? -1 : _captureOrder.Max();
            captures = new object?[highest + 1];
            for (var i = 0; i < _captureOrder.Length; i++)
            {
                captures[_captureOrder[i]] = match.Groups[i + 1].Value;
            }
            return true;
        }
    }
}

/// <summary>
/// Pairs a supported code with the language's name written in that language.
/// </summary>
public sealed record LanguageChoice(string Code, string NativeName);

/// <summary>Short translation helpers for code-behind.</summary>
public static class L
{
    /// <summary>
    /// Each call reads the active language once; the returned strings do not update after a later
    /// switch.
    /// </summary>
    public static string T(string key) => LocalizationService.Instance.Get(key);
    public static string F(string key, params object?[] args) => LocalizationService.Instance.Format(key, args);
    public static string D(string text) => LocalizationService.Instance.TranslateDynamic(text);
}

/// <summary>
/// XAML markup extension that binds to a translated key. The service raises
/// property changes after a language switch, so bindings update live.
/// </summary>
[MarkupExtensionReturnType(typeof(object))]
public sealed class LocExtension : MarkupExtension
{
    /// <summary>
    /// Left empty, the binding reads the indexer with a blank key and shows an empty string.
    /// </summary>
    public string Key { get; set; } = string.Empty;

    public LocExtension()
    {
    }

    public LocExtension(string key)
    {
        Key = key;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // A one-way binding to the singleton's indexer, refreshed by its "Item[]" notifications.
        var binding = new Binding($"[{Key}]")
        {
            Source = LocalizationService.Instance,
            Mode = BindingMode.OneWay
        };
        return binding.ProvideValue(serviceProvider);
    }
}

/// <summary>
/// Translates the text, headers, content, titles and tooltips of a visual tree.
/// Elements marked with Skip are left out together with their children.
/// </summary>
public static class UiLocalizer
{
    /// <summary>
    /// A false default means every element is translated unless it is marked.
    /// </summary>
    public static readonly DependencyProperty SkipProperty =
        DependencyProperty.RegisterAttached(
            "Skip",
            typeof(bool),
            typeof(UiLocalizer),
            new PropertyMetadata(false));

    public static void SetSkip(DependencyObject element, bool value)
    {
        element.SetValue(SkipProperty, value);
    }

    public static bool GetSkip(DependencyObject element)
    {
        return (bool)element.GetValue(SkipProperty);
    }

    /// <summary>
    /// Walks the visual tree depth-first, translating each element before its children, and skips a
    /// marked element's whole subtree. Values are set once, so the walk must run again after each
    /// language change.
    /// </summary>
    public static void Refresh(DependencyObject root)
    {
        if (GetSkip(root))
        {
            return;
        }

        TranslateElement(root);
        var childCount = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < childCount; i++)
        {
            Refresh(VisualTreeHelper.GetChild(root, i));
        }
    }

    private static void TranslateElement(DependencyObject element)
    {
        var service = LocalizationService.Instance;
        // The first matching case wins. HeaderedContentControl comes before its ContentControl
        // base, so only its string header is translated. A Window derives from ContentControl and
        // reaches its title case only when its Content is not a string.
        switch (element)
        {
            case TextBlock text:
                TranslateCurrentValue(text, TextBlock.TextProperty, text.Text, service);
                break;
            case HeaderedContentControl headered when headered.Header is string header:
                TranslateCurrentValue(headered, HeaderedContentControl.HeaderProperty, header, service);
                break;
            case ContentControl content when content.Content is string contentText:
                TranslateCurrentValue(content, ContentControl.ContentProperty, contentText, service);
                break;
            case Window window:
                TranslateCurrentValue(window, Window.TitleProperty, window.Title, service);
                break;
        }

        // Tooltips are handled apart from the switch, so any element type, including those above,
        // gets its string tooltip translated.
        if (element is FrameworkElement frameworkElement &&
            frameworkElement.ToolTip is string tooltip)
        {
            var translatedTooltip = service.TranslateDynamic(tooltip);
            if (!string.Equals(tooltip, translatedTooltip, StringComparison.Ordinal))
            {
                frameworkElement.SetCurrentValue(FrameworkElement.ToolTipProperty, translatedTooltip);
            }
        }
    }

    /// <summary>
    /// The translation starts from the text currently shown. A later switch therefore translates
    /// from the previous language through catalogue and template matching.
    /// </summary>
    private static void TranslateCurrentValue(DependencyObject target, DependencyProperty property,
        string value, LocalizationService service)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }
        var translated = service.TranslateDynamic(value);
        // SetCurrentValue keeps existing bindings and styles in place instead of overriding them
        // with a local value, and it is skipped when nothing changed.
        if (!string.Equals(value, translated, StringComparison.Ordinal))
        {
            target.SetCurrentValue(property, translated);
        }
    }
}
