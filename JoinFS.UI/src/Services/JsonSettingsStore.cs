using System.Text.Json;

namespace JoinFS.UI.Services;

/// <summary>
/// Keeps UserSettings in a JSON file (settings.json in the user's application data, JoinFS folder).
/// Load returns the live instance, read from the file once; Save writes it back.
/// </summary>
public sealed class JsonSettingsStore(string path) : ISettingsStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private UserSettings? _settings;

    public static string DefaultPath => Path.Combine(
        // Create: without it a missing folder (no ~/.config yet) reads as "", a path relative to the working directory.
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "JoinFS", "settings.json");

    public UserSettings Load()
    {
        if (_settings != null) return _settings;
        try
        {
            if (File.Exists(path))
                _settings = JsonSerializer.Deserialize<UserSettings>(File.ReadAllText(path), Options);
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // An unreadable file starts the user afresh; it is replaced on the next save.
            UiHost.Log("Settings not read from " + path + ": " + ex.Message);
        }
        return _settings ??= new UserSettings();
    }

    public void Save(UserSettings settings)
    {
        _settings = settings;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(settings, Options));
    }
}
