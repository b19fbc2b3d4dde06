using System;
using System.Collections.Generic;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>The part of the user's settings the Settings page edits, read from and saved to the store.</summary>
internal sealed class PreferencesSession(ISettingsStore store)
{
    public Preferences Preferences => store.Load().Preferences;

    public IReadOnlyList<ShortcutBinding> Shortcuts => store.Load().Shortcuts;

    /// <summary>Applies <paramref name="change"/> to the stored settings and saves them when it returns true.</summary>
    public void Save(Func<UserSettings, bool> change)
    {
        var settings = store.Load();
        if (change(settings)) store.Save(settings);
    }
}
