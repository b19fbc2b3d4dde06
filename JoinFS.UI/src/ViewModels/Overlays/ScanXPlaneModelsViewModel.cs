using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// Scans X-Plane's models: the X-Plane folder (kept by the scan source), the aircraft folders to
/// include and the CSL packs not yet linked. Scan needs an X-Plane install and fails while a scan is
/// running; a scan started here leaves no scan waiting for the next connect.
/// </summary>
public sealed partial class ScanXPlaneModelsViewModel : OverlayViewModel
{
    private readonly ProfileViewModel _profile;
    private readonly IXPlaneScanSource _scan;
    private readonly IPlatform _platform;

    public ScanXPlaneModelsViewModel(ProfileViewModel profile, IXPlaneScanSource scan, IPlatform platform)
    {
        _profile = profile;
        _scan = scan;
        _platform = platform;
        _folderPath = scan.SimFolder;
        ListFolder();
    }

    public override string Title => Loc.T("Scan X-Plane models");

    [ObservableProperty] private string _folderPath;

    public ObservableCollection<ScanChoiceViewModel> AircraftFolders { get; } = new();

    public bool HasNoAircraftFolders => AircraftFolders.Count == 0;

    /// <summary>The packs the plugin does not know yet, ticked to be linked by the scan.</summary>
    public ObservableCollection<ScanChoiceViewModel> CslPacks { get; } = new();

    public bool HasNoCslPacks => CslPacks.Count == 0;

    [ObservableProperty] private string? _errorMessage;

    partial void OnFolderPathChanged(string value) => ListFolder();

    private void ListFolder()
    {
        var folder = FolderPath.Trim();
        var ticked = AircraftFolders.ToDictionary(a => a.Key, a => a.IsSelected);
        AircraftFolders.Clear();
        foreach (var name in _scan.ListAircraftFolders(folder))
            AircraftFolders.Add(new ScanChoiceViewModel(name, name,
                ticked.TryGetValue(name, out var selected) ? selected : _scan.InitialScanFolders.Contains(name)));
        CslPacks.Clear();
        foreach (var pack in _scan.CslPacks(folder).Where(p => !p.Linked))
            CslPacks.Add(new ScanChoiceViewModel(pack.Name, Loc.F("{0} ({1} models)", pack.Name, pack.ModelCount), true));
        OnPropertyChanged(nameof(HasNoAircraftFolders));
        OnPropertyChanged(nameof(HasNoCslPacks));
    }

    [RelayCommand]
    private async Task BrowseAsync()
    {
        var picked = await _platform.PickFolderAsync(Loc.T("Select the root X-Plane folder"));
        if (picked != null) FolderPath = picked;
    }

    [RelayCommand]
    private void Scan()
    {
        var folder = FolderPath.Trim();
        if (folder.Length == 0)
        {
            ErrorMessage = Loc.T("Please choose the X-Plane folder.");
            return;
        }
        if (!_scan.IsValidInstall(folder))
        {
            ErrorMessage = XPlaneFolderText.NotAnInstall;
            return;
        }
        _scan.SaveFolder(folder);
        var aircraft = AircraftFolders.Where(a => a.IsSelected).Select(a => a.Key).ToArray();
        var packs = CslPacks.Where(p => p.IsSelected).Select(p => p.Key).ToArray();
        if (!_scan.Scan(folder, aircraft, packs))
        {
            ErrorMessage = Loc.T("A scan is already running. Please try again when it has finished.");
            return;
        }
        _profile.ModelScanOnConnect = false;
        Close();
    }
}
