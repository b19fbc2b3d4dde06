using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;
using JoinFS.UI.ViewModels.Overlays;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// Shortcuts settings section: one row per action with its key combination. Change… captures a new
/// combination; <see cref="PollShortcuts"/> runs the action of each enabled row whose combination the
/// simulator reports pressed. The rows are kept in the settings.
/// </summary>
public sealed class ShortcutsSettingsViewModel : SettingsSectionViewModel
{
    private readonly PreferencesSession _preferences;
    private readonly IShell _shell;
    private readonly ISimulatorLink _simulator;
    private readonly Action<string> _report;

    internal ShortcutsSettingsViewModel(Action<SettingsSectionViewModel> toggle, PreferencesSession preferences, IShell shell,
        ISimulatorLink simulator, Action<string> report)
        : base(Loc.T("Shortcuts"), toggle)
    {
        _preferences = preferences;
        _shell = shell;
        _simulator = simulator;
        _report = report;
        var stored = preferences.Shortcuts;
        // An action with nothing stored yet starts switched off and without a combination.
        Rows = Enum.GetValues<ShortcutAction>()
            .Select(a => new ShortcutRowViewModel(stored.FirstOrDefault(b => b.Action == a) ?? new ShortcutBinding(a, false, ""),
                LabelOf(a), Change, Save))
            .ToArray();
    }

    public IReadOnlyList<ShortcutRowViewModel> Rows { get; }

    public void PollShortcuts()
    {
        foreach (var keys in _simulator.TakePressedKeys())
            foreach (var row in Rows)
                if (row.Binding is { Enabled: true } binding && string.Equals(binding.Combination, keys, StringComparison.OrdinalIgnoreCase))
                    _simulator.RunShortcut(binding.Action);
    }

    private void Change(ShortcutRowViewModel row) =>
        _shell.ShowOverlay(new ShortcutCaptureViewModel(row.Label, combination =>
        {
            row.Binding = row.Binding with { Combination = combination };
            _report(Loc.F("{0}: {1}", row.Label, combination));
        }));

    private void Save() => _preferences.Save(s =>
    {
        s.Shortcuts = Rows.Select(r => r.Binding).ToList();
        return true;
    });

    private static string LabelOf(ShortcutAction action) => action switch
    {
        ShortcutAction.Displace => Loc.T("Displace"),
        ShortcutAction.DriftFix => Loc.T("Drift fix"),
        ShortcutAction.SlowDown => Loc.T("Slow down"),
        _ => Loc.T("Ground"),
    };
}

/// <summary>One shortcut: the enable box, the action, its combination and the Change… link.</summary>
public sealed partial class ShortcutRowViewModel : ObservableObject
{
    private readonly Action<ShortcutRowViewModel> _change;
    private readonly Action _changed;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Enabled), nameof(Combination))]
    private ShortcutBinding _binding;

    internal ShortcutRowViewModel(ShortcutBinding binding, string label, Action<ShortcutRowViewModel> change, Action changed)
    {
        _binding = binding;
        Label = label;
        _change = change;
        _changed = changed;
    }

    public string Label { get; }

    public bool Enabled
    {
        get => Binding.Enabled;
        set => Binding = Binding with { Enabled = value };
    }

    /// <summary>The combination as shown; "Not set" until one is captured.</summary>
    public string Combination => Binding.Combination.Length > 0 ? Binding.Combination : Loc.T("Not set");

    [RelayCommand] private void Change() => _change(this);

    partial void OnBindingChanged(ShortcutBinding value) => _changed();
}
