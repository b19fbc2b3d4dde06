/*
 * Looks up translations by using the English text itself as the resource key, and falls back to
 * that English text when there is no entry. F fills placeholders in the translated text, and
 * TExtension brings the same lookup into XAML. Lookups read the shared Culture setting each time
 * they run.
 */
using System;
using System.Globalization;
using System.Resources;
using Avalonia.Markup.Xaml;

namespace JoinFS.UI.Localization;

public static class Loc
{
    private static readonly ResourceManager Resources =
        new("JoinFS.UI.Resources.Strings", typeof(Loc).Assembly);

    public static CultureInfo Culture { get; set; } = CultureInfo.CurrentUICulture;

    public static string T(string english)
    {
        // A null result or a missing resource file both return the English text unchanged.
        try { return Resources.GetString(english, Culture) ?? english; }
        catch (MissingManifestResourceException) { return english; }
    }

    /// <summary>
    /// The lookup uses Culture, but formatting uses CurrentCulture.
    /// </summary>
    public static string F(string english, params object[] args) =>
        string.Format(CultureInfo.CurrentCulture, T(english), args);
}

public sealed class TExtension : MarkupExtension
{
    public TExtension(string english) => English = english;
    public string English { get; set; }
    public bool Upper { get; set; }
    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        string s = Loc.T(English);
        return Upper ? s.ToUpper(Loc.Culture) : s;
    }
}
