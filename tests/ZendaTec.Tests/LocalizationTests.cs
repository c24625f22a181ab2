/*
 * Exercises the shared localization singleton: code normalisation, switching the current language,
 * key lookup with fallbacks, reverse lookup from text to key, and translation of free text through
 * L.D. Every test changes the same process-wide instance. The class therefore joins the
 * "Localisation" collection, which xUnit never runs in parallel with other classes in that
 * collection. Dispose also puts the language back to UK English after each test.
 */
using Xunit;

namespace ZendaTec.Tests;

[Collection("Localisation")]
public sealed class LocalizationTests : IDisposable
{
    private static readonly LocalizationService Service = LocalizationService.Instance;

    /// <summary>
    /// Because the reset runs after each test, every test starts in English.
    /// GetUsesTheCurrentLanguageThenTheKey depends on this for its first assertion.
    /// </summary>
    public void Dispose() => Service.Apply(LocalizationService.EnglishUnitedKingdom, false);

    /// <summary>
    /// Normalise trims spaces and accepts underscores and any letter case. A bare language such as
    /// "de" maps to its full code. Unknown or null input falls back to UK English, which is why
    /// "it_IT" gives English.
    /// </summary>
    [Theory]
    [InlineData(" fr-FR ", LocalizationService.FrenchFrance)]
    [InlineData("es_es", LocalizationService.SpanishSpain)]
    [InlineData("de", LocalizationService.GermanGermany)]
    [InlineData("en-uk", LocalizationService.EnglishUnitedKingdom)]
    [InlineData("it_IT", LocalizationService.EnglishUnitedKingdom)]
    [InlineData(null, LocalizationService.EnglishUnitedKingdom)]
    public void NormaliseMapsCodesAndFallsBackToEnglish(string? code, string expected)
        => Assert.Equal(expected, LocalizationService.Normalise(code));

    [Fact]
    public void ApplyReportsOnlyARealChange()
    {
        // Revision is read first so only this test's changes are counted. The first Apply raises
        // it by one. Repeating the same normalised code returns false and leaves it unchanged.
        // "xx" returns true because it normalises to English, which differs from French.
        var revision = Service.Revision;

        Assert.True(Service.Apply("fr-FR", false));
        Assert.False(Service.Apply(LocalizationService.FrenchFrance, false));
        Assert.Equal(revision + 1, Service.Revision);
        Assert.Equal("fr-FR", Service.CurrentCulture.Name);
        Assert.True(Service.Apply("xx", false)); // unknown code: English
        Assert.Equal(LocalizationService.EnglishUnitedKingdom, Service.CurrentCode);
    }

    [Fact]
    public void GetUsesTheCurrentLanguageThenTheKey()
    {
        // L.F fills the German template with its argument. A missing key comes back as the key
        // itself, and a blank key gives an empty string.
        Assert.Equal("Monitors", L.T("Xaml_064"));
        Service.Apply("de_DE", false);
        Assert.Equal("Monitore", L.T("Xaml_064"));
        Assert.Equal("Zeitzone: UTC", L.F("Tpl_Timezone", "UTC"));
        Assert.Equal("No_Such_Key", L.T("No_Such_Key"));
        Assert.Equal("", L.T(" "));
    }

    [Fact]
    public void TryGetKeyFindsTextInAnyLanguage()
    {
        // TryGetKey matches exact catalogue text in any language. The last lookup fails because
        // "moniteurs " differs by case and a trailing space, so matching neither trims nor folds
        // case.
        Assert.True(LocalizationCatalog.TryGetKey("Moniteurs", out var key));
        Assert.Equal("Xaml_064", key);
        Assert.True(LocalizationCatalog.TryGetKey("Ouvrir Talvoza", out key));
        Assert.Equal("Open Talvoza", Service.Get(key));
        Assert.False(LocalizationCatalog.TryGetKey("moniteurs ", out _));
    }

    [Fact]
    public void TranslateDynamicConvertsKnownText()
    {
        Service.Apply("fr_FR", false);
        // An exact catalogue text from another language.
        Assert.Equal("Moniteurs", L.D("Monitors"));
        Assert.Equal("Illimité", L.D("Unbegrenzt"));
        // A filled template: the most specific one wins over "{0} visible".
        Assert.Equal("5 moniteurs visibles", L.D("5 monitors visible"));
        Assert.Equal("2 critiques, 1 en avertissement sans règle d'alerte", L.D("2 críticos, 1 en advertencia sin regla de alerta"));
        // Text already in French, and unknown text, stay as they are.
        Assert.Equal("5 moniteurs visibles", L.D("5 moniteurs visibles"));
        Assert.Equal("Disk C free", L.D("Disk C free"));
        // A known heading keeps its value.
        Assert.Equal("Vue d'ensemble indisponible: timeout", L.D("Overview unavailable: timeout"));
        Assert.Equal("Moniteurs: -", L.D("Monitors: -"));
        // Each line is translated on its own and joined with the platform line break.
        Assert.Equal("Moniteurs" + Environment.NewLine + "Illimité" + Environment.NewLine + "Disk C free",
            L.D("Monitors\r\nUnlimited\nDisk C free"));
        // When no line translates, the original string comes back untouched. Its bare "\n" is kept
        // rather than rejoined with Environment.NewLine as in the case above.
        Assert.Equal("Disk\nC", L.D("Disk\nC"));
    }
}
