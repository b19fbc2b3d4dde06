/*
 * Lets the user pick the simulator folder and what to scan, then passes those choices to the scan
 * source. The constructor copies the source's add-ons, extra folders and saved folder, and each
 * change of FolderPath rebuilds the subfolder list from the source. Scan checks the trimmed
 * folder, saves it, gathers the ticked keys and the non-blank lines of OtherFolders, and closes
 * only when the source accepts the scan.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// Scans the simulator's models: the folder (kept by the scan source), the subfolders and add-ons to
/// include, and other folders one to a line. Scan needs a folder and fails while a scan is running.
/// </summary>
public sealed partial class ScanModelsViewModel : OverlayViewModel
{
    private readonly IModelScanSource _scan;
    private readonly IPlatform _platform;

    public ScanModelsViewModel(IModelScanSource scan, bool isSimulatorFound, IPlatform platform)
    {
        _scan = scan;
        _platform = platform;
        IsSimulatorFound = isSimulatorFound;
        // Add-ons are read once here, so their ticks last as long as the overlay and are not
        // rebuilt when the folder changes.
        Addons = scan.AddOns.Select(a => new ScanChoiceViewModel(a.Key, a.Name, a.Selected)).ToArray();
        _otherFolders = string.Join(Environment.NewLine, scan.AdditionalFolders);
        // Setting the field rather than FolderPath does not raise OnFolderPathChanged, so the next
        // line builds the list itself.
        _folderPath = scan.SimFolder;
        ListSubfolders();
    }

    public override string Title => Loc.T("Scan models");

    public string SimulatorName => _scan.SimulatorName;

    /// <summary>Whether the simulator was connected when the overlay opened.</summary>
    public bool IsSimulatorFound { get; }

    public string SimulatorStatus => Loc.T("Not connected");

    public string FolderLabel => _scan.FolderPrompt;

    [ObservableProperty] private string _folderPath;

    public bool ShowSubfolders => _scan.ListsSubfolders;

    public ObservableCollection<ScanChoiceViewModel> Subfolders { get; } = new();

    public bool HasNoSubfolders => Subfolders.Count == 0;

    public IReadOnlyList<ScanChoiceViewModel> Addons { get; }

    public bool HasNoAddons => Addons.Count == 0;

    [ObservableProperty] private string _otherFolders;

    [ObservableProperty] private string? _errorMessage;

    partial void OnFolderPathChanged(string value) => ListSubfolders();

    /// <summary>Lists the folder's subfolders; one listed before keeps its tick, a new one is ticked when the source scans it first.</summary>
    private void ListSubfolders()
    {
        // Ticks are kept by key before clearing. For example, if A was unticked and the new folder
        // lists A and B, A stays unticked, and B is ticked only if InitialSubfolders holds it.
        var ticked = Subfolders.ToDictionary(s => s.Key, s => s.IsSelected);
        var names = _scan.ListSubfolders(FolderPath.Trim());
        Subfolders.Clear();
        foreach (var name in names)
            Subfolders.Add(new ScanChoiceViewModel(name, name,
                ticked.TryGetValue(name, out var selected) ? selected : _scan.InitialSubfolders.Contains(name)));
        // HasNoSubfolders is computed, so its change is raised here after the rebuild.
        OnPropertyChanged(nameof(HasNoSubfolders));
    }

    [RelayCommand]
    private async Task BrowseAsync()
    {
        var picked = await _platform.PickFolderAsync(Loc.T("Select the main simulator folder"));
        if (picked != null) FolderPath = picked;
    }

    [RelayCommand]
    private void Scan()
    {
        var folder = FolderPath.Trim();
        if (folder.Length == 0)
        {
            ErrorMessage = Loc.T("Please choose the simulator folder.");
            return;
        }
        // The folder is saved before the scan is tried, so it is kept even when a running scan
        // refuses this one.
        _scan.SaveFolder(folder);
        var subfolders = ShowSubfolders ? Subfolders.Where(s => s.IsSelected).Select(s => s.Key).ToArray() : [];
        var addOns = Addons.Where(a => a.IsSelected).Select(a => a.Key).ToArray();
        // TrimEntries also drops the '\r' left by Windows line ends, and blank lines are removed.
        var others = OtherFolders.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // On false the overlay stays open with every choice intact for another try.
        if (!_scan.Scan(folder, subfolders, addOns, others))
        {
            ErrorMessage = Loc.T("A scan is already running. Please try again when it has finished.");
            return;
        }
        Close();
    }
}
