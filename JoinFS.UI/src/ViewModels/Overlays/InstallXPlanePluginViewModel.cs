/*
 * Installs the plugin into a chosen X-Plane folder. The path starts from the installer's saved
 * folder or the first install found; picking a found install or browsing replaces the text, and
 * the user may also type one. Install trims the path and lets the installer decide whether it is
 * an install. An invalid folder shows an error and keeps the overlay open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// Installs the plugin into an X-Plane folder, typed, browsed or picked from the installs found; a
/// folder that is not an install is refused.
/// </summary>
public sealed partial class InstallXPlanePluginViewModel : OverlayViewModel
{
    private readonly IXPlanePluginInstaller _installer;
    private readonly IPlatform _platform;

    public InstallXPlanePluginViewModel(IXPlanePluginInstaller installer, IPlatform platform)
    {
        _installer = installer;
        _platform = platform;
        Installations = installer.Installs;
        // Starts from the saved folder, else the first install found, else an empty string.
        _xPlanePath = installer.SavedFolder ?? Installations.FirstOrDefault()?.Folder ?? "";
        // Preselects the install whose folder matches under XPlaneFolderText.Same, or nothing when
        // none does. The backing fields are assigned directly, so OnSelectedInstallationChanged
        // does not run here.
        _selectedInstallation = Installations.FirstOrDefault(i => XPlaneFolderText.Same(i.Folder, _xPlanePath));
    }

    public override string Title => Loc.T("Install X-Plane plugin");

    [ObservableProperty] private string _xPlanePath;

    public IReadOnlyList<XPlaneInstallInfo> Installations { get; }

    public bool HasMultipleInstallations => Installations.Count > 1;

    [ObservableProperty] private XPlaneInstallInfo? _selectedInstallation;

    [ObservableProperty] private string? _errorMessage;

    partial void OnSelectedInstallationChanged(XPlaneInstallInfo? value)
    {
        // Picking an install overwrites the typed path; clearing the selection leaves the path as
        // it is.
        if (value != null) XPlanePath = value.Folder;
    }

    [RelayCommand]
    private async Task BrowseAsync()
    {
        var picked = await _platform.PickFolderAsync(Loc.T("Select the root X-Plane folder"));
        if (picked != null) XPlanePath = picked;
    }

    [RelayCommand]
    private async Task InstallAsync()
    {
        var folder = XPlanePath.Trim();
        if (!_installer.IsValidInstall(folder))
        {
            ErrorMessage = XPlaneFolderText.NotAnInstall;
            return;
        }
        ErrorMessage = null;
        // The install cannot be cancelled. Close is reached only after it completes, so an
        // exception from InstallAsync leaves the overlay open.
        await _installer.InstallAsync(folder, CancellationToken.None);
        Close();
    }

    [RelayCommand] private void Cancel() => Close();
}
