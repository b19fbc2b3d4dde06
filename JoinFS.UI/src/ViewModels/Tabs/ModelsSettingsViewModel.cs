using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.ViewModels.Overlays;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// Models settings section: Model scanning + Model matching handoffs.
/// OpenModelScanningCommand opens the Scan Models overlay; OpenModelMatchingCommand
/// jumps to the Models tab.
/// </summary>
public sealed partial class ModelsSettingsViewModel : SettingsSectionViewModel
{
    private readonly IShell _shell;
    private readonly Func<bool> _isSimulatorConnected;
    private readonly IPlatform _platform;
    private readonly IXPlaneScanSource _xplaneScan;
    private readonly IModelScanSource _modelScan;

    internal ModelsSettingsViewModel(Action<SettingsSectionViewModel> toggle, ProfileViewModel profile, IShell shell, Func<bool> isSimulatorConnected,
                                     IPlatform platform, IXPlaneScanSource xplaneScan, IModelScanSource modelScan, bool isXPlaneBuild)
        : base(Loc.T("Models"), toggle)
    {
        Profile = profile;
        _shell = shell;
        _isSimulatorConnected = isSimulatorConnected;
        _platform = platform;
        _xplaneScan = xplaneScan;
        _modelScan = modelScan;
        IsXPlaneBuild = isXPlaneBuild;
    }

    /// <summary>Shared profile model, handed to the X-Plane scan overlay.</summary>
    public ProfileViewModel Profile { get; }

    /// <summary>True when this is the X-Plane build, so <see cref="OpenModelScanningCommand"/> opens the
    /// X-Plane model scan; false on the FlightSimulator build.</summary>
    public bool IsXPlaneBuild { get; }

    /// <summary>Opens the Scan Models overlay bound to the build-appropriate scan source.</summary>
    [RelayCommand] private void OpenModelScanning()
    {
        // The connection check runs once, here, so the scan overlay gets the state at the moment
        // it opens, not a live value.
        _shell.ShowOverlay(IsXPlaneBuild
            ? new ScanXPlaneModelsViewModel(Profile, _xplaneScan, _platform)
            : new ScanModelsViewModel(_modelScan, _isSimulatorConnected(), _platform));
    }

    [RelayCommand] private void OpenModelMatching() => _shell.GoTo(TabId.Models);
}

/// <summary>
/// User Interface settings section: thin UI model over the persisted window-behaviour and map-style
/// preferences; only <see cref="AlwaysOnTop"/> and <see cref="MapStyle"/> are persisted.
/// </summary>
public sealed partial class UserInterfaceSettingsViewModel : PersistedSettingsSectionViewModel
{
    [ObservableProperty] private bool _alwaysOnTop;
    /// <summary>
    /// The MapStyle change also notifies SelectedMapStyleOption, so the picker follows edits made
    /// through MapStyle.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SelectedMapStyleOption))] private MapStyle _mapStyle;

    internal UserInterfaceSettingsViewModel(Action<SettingsSectionViewModel> toggle, PreferencesSession preferences)
        : base(Loc.T("User Interface"), toggle, preferences)
    {
        // Assigning the backing fields skips the generated change notifications, so loading stored
        // values raises no PropertyChanged.
        _alwaysOnTop = Prefs.AlwaysOnTop;
        _mapStyle = Prefs.MapStyle;
        MapStyleOptions = [new MapStyleOption(MapStyle.Standard, Loc.T("OpenStreetMap")), new MapStyleOption(MapStyle.Watercolor, Loc.T("Watercolor"))];
    }

    /// <summary>The two selectable map tile styles, in display order, for the picker.</summary>
    public IReadOnlyList<MapStyleOption> MapStyleOptions { get; }

    /// <summary>The map-tile-style option bound to the Map style picker; setting it updates
    /// <see cref="MapStyle"/>.</summary>
    public MapStyleOption SelectedMapStyleOption
    {
        // First throws if MapStyle holds a value with no entry in MapStyleOptions, so every stored
        // style needs a matching option.
        get => MapStyleOptions.First(o => o.Style == MapStyle);
        // A null selection leaves MapStyle unchanged rather than clearing it.
        set { if (value is not null) MapStyle = value.Style; }
    }

    /// <summary>
    /// Only these two names persist; SelectedMapStyleOption changes reach storage through MapStyle.
    /// A new persisted property must be added here and in Write.
    /// </summary>
    private protected override bool Persists(string property) => property is nameof(AlwaysOnTop) or nameof(MapStyle);

    private protected override bool Write(Preferences p)
    {
        p.AlwaysOnTop = AlwaysOnTop;
        p.MapStyle = MapStyle;
        return true;
    }
}

/// <summary>Label/value pair for the map style picker; the label is localized, the value identifies the option.</summary>
public sealed record MapStyleOption(MapStyle Style, string Name);
