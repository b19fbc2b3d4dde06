using System.Collections.Generic;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Services;
using JoinFS.UI.ViewModels.Overlays;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// The Settings page: one card per section, at most one open at a time (the view scrolls to the one
/// opened), a status line, and About. Always on top is applied to the main window here.
/// </summary>
public sealed partial class SettingsViewModel : ObservableObject
{
    private readonly AppServices _services;
    private readonly IShell _shell;

    public SettingsViewModel(AppServices services, IShell shell, ProfileViewModel profile)
    {
        _services = services;
        _shell = shell;
        var preferences = new PreferencesSession(services.Settings);
        Profile = new ProfileSettingsViewModel(Toggle, profile);
        Simulator = new SimulatorSettingsViewModel(Toggle, preferences);
        Models = new ModelsSettingsViewModel(Toggle, profile, shell, () => services.Simulator.State == ConnectionState.Connected,
            services.Platform, services.XPlaneScan, services.ModelScan, services.AppInfo.IsXPlaneBuild);
        UserInterface = new UserInterfaceSettingsViewModel(Toggle, preferences);
        Shortcuts = new ShortcutsSettingsViewModel(Toggle, preferences, shell, services.Simulator, Report);
        Variables = new VariablesSettingsViewModel(Toggle, services, shell, Report);
        Sections = [Profile, Simulator, Models, UserInterface, Shortcuts, Variables];

        UserInterface.PropertyChanged += OnUserInterfaceChanged;
        ApplyAlwaysOnTop();
    }

    public ProfileSettingsViewModel Profile { get; }
    public SimulatorSettingsViewModel Simulator { get; }
    public ModelsSettingsViewModel Models { get; }
    public UserInterfaceSettingsViewModel UserInterface { get; }
    public ShortcutsSettingsViewModel Shortcuts { get; }
    public VariablesSettingsViewModel Variables { get; }
    public IReadOnlyList<SettingsSectionViewModel> Sections { get; }

    /// <summary>The open section; null while all are closed.</summary>
    [ObservableProperty] private SettingsSectionViewModel? _openSection;

    [ObservableProperty] private string _statusMessage = "";

    /// <summary>Opens <paramref name="section"/>, closing the open one, or closes it when it is open.</summary>
    private void Toggle(SettingsSectionViewModel section) => OpenSection = OpenSection == section ? null : section;

    partial void OnOpenSectionChanged(SettingsSectionViewModel? value)
    {
        foreach (var section in Sections) section.IsOpen = section == value;
    }

    private void Report(string message) => StatusMessage = message;

    /// <summary>Called by the shell every 100 ms.</summary>
    public void PollShortcuts() => Shortcuts.PollShortcuts();

    private void OnUserInterfaceChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(UserInterfaceSettingsViewModel.AlwaysOnTop)) ApplyAlwaysOnTop();
    }

    private void ApplyAlwaysOnTop()
    {
        if (UiHost.MainWindowOrNull is { } window) window.Topmost = UserInterface.AlwaysOnTop;
    }

    [RelayCommand]
    private void OpenAbout() => _shell.ShowOverlay(new AboutViewModel(_services.AppInfo, _services.Updates, _services.Platform));
}
