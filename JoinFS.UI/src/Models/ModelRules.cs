namespace JoinFS.UI.Models;

/// <summary>One row of the matching table: Original is shown as Substitute. Default rules come with the
/// program and cannot be removed.</summary>
public sealed record ModelRule(string Original, string Substitute, bool IsDefault);

/// <summary>The model a substitute is chosen for.</summary>
public sealed record ModelTarget(string Original);

/// <summary>An installed model: its title, grouped by type and variation in the pickers.</summary>
public sealed record ModelInfo(string Title, string Type, string Variation);

public enum MapStyle { Standard, Watercolor }

/// <summary>Window and map preferences, kept in the settings.</summary>
public sealed class Preferences
{
    public bool AlwaysOnTop { get; set; }
    public MapStyle MapStyle { get; set; }
    /// <summary>Colour of the labels the simulator shows on other aircraft, as "#AARRGGBB".</summary>
    public string LabelColor { get; set; } = "#FFFFFFFF";
}
