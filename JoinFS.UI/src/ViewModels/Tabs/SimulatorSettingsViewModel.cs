using System;
using System.Collections.Generic;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// Simulator settings section: the colour of the labels the simulator shows on other aircraft, picked
/// from the swatches and kept in the preferences.
/// </summary>
public sealed partial class SimulatorSettingsViewModel : PersistedSettingsSectionViewModel
{
    [ObservableProperty, NotifyPropertyChangedFor(nameof(LabelBrush))] private Color _labelColor;

    internal SimulatorSettingsViewModel(Action<SettingsSectionViewModel> toggle, PreferencesSession preferences)
        : base(Loc.T("Simulator"), toggle, preferences)
    {
        // A stored value that does not parse falls back to white.
        _labelColor = Color.TryParse(Prefs.LabelColor, out var color) ? color : Colors.White;
    }

    /// <summary>The colours offered, in display order; each swatch passes its own brush to <see cref="PickColorCommand"/>.</summary>
    public IReadOnlyList<ISolidColorBrush> Swatches { get; } =
    [
        Brushes.White, Brushes.Yellow, Brushes.Orange, Brushes.Red,
        Brushes.Magenta, Brushes.Cyan, Brushes.LimeGreen, Brushes.DodgerBlue,
    ];

    public IBrush LabelBrush => new ImmutableSolidColorBrush(LabelColor);

    [RelayCommand] private void PickColor(ISolidColorBrush swatch) => LabelColor = swatch.Color;

    private protected override bool Persists(string property) => property is nameof(LabelColor);

    private protected override bool Write(Preferences p)
    {
        p.LabelColor = $"#{LabelColor.ToUInt32():X8}";
        return true;
    }
}
