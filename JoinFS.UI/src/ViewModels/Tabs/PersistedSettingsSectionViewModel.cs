using System;
using JoinFS.UI.Models;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// A section over the stored <see cref="Preferences"/>: a change of a property it <see cref="Persists"/>
/// is written with <see cref="Write"/> and, when that reports a change, saved.
/// </summary>
public abstract class PersistedSettingsSectionViewModel : SettingsSectionViewModel
{
    private readonly PreferencesSession _preferences;

    private protected PersistedSettingsSectionViewModel(string title, Action<SettingsSectionViewModel> toggle, PreferencesSession preferences)
        : base(title, toggle)
    {
        _preferences = preferences;
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is { } name && Persists(name)) _preferences.Save(s => Write(s.Preferences));
        };
    }

    /// <summary>The stored preferences, for the section to load its values from.</summary>
    private protected Preferences Prefs => _preferences.Preferences;

    private protected abstract bool Persists(string property);

    /// <summary>Copies the section's values into <paramref name="p"/>; true when they are to be saved.</summary>
    private protected abstract bool Write(Preferences p);
}
