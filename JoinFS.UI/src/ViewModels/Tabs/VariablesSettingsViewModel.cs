using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;
using JoinFS.UI.ViewModels.Overlays;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// Variables settings section: every variable file the catalog assigns, built-in ones marked. Remove
/// takes a file off every model that lists it; Edit variables… opens the Variables overlay for the
/// user's aircraft (or the first assigned model while there is none).
/// </summary>
public sealed partial class VariablesSettingsViewModel : SettingsSectionViewModel
{
    private readonly IVariablesCatalog _catalog;
    private readonly IModelCatalog _models;
    private readonly ISimulatorLink _simulator;
    private readonly IPlatform _platform;
    private readonly IShell _shell;
    private readonly Action<string> _report;

    internal VariablesSettingsViewModel(Action<SettingsSectionViewModel> toggle, AppServices services, IShell shell, Action<string> report)
        : base(Loc.T("Variables"), toggle)
    {
        _catalog = services.Variables;
        _models = services.Models;
        _simulator = services.Simulator;
        _platform = services.Platform;
        _shell = shell;
        _report = report;
        Reload();
    }

    public ObservableCollection<VariableFileRowViewModel> Rows { get; } = new();

    private void Reload()
    {
        var files = _catalog.GetAssignments().SelectMany(a => a.Files).Distinct(StringComparer.Ordinal);
        CollectionSync.Reconcile(Rows, [.. files.Select(f => new VariableFileRowViewModel(f, _catalog.IsBuiltIn(f),
            Path.Combine(_catalog.FilesFolder, f), Remove))]);
    }

    private void Remove(VariableFileRowViewModel row)
    {
        foreach (var assignment in _catalog.GetAssignments())
            for (var i = assignment.Files.Count - 1; i >= 0; i--)
                if (assignment.Files[i] == row.Name) _catalog.RemoveFile(assignment.Model, i);
        _catalog.Apply();
        Reload();
        _report(Loc.F("Removed {0}.", row.Name));
    }

    [RelayCommand]
    private void EditVariables()
    {
        var model = _simulator.GetAircraft().FirstOrDefault(a => a.Source == AircraftSource.User)?.Model
                    ?? _catalog.GetAssignments().FirstOrDefault()?.Model ?? "";
        var overlay = new VariablesOverlayViewModel(model, _catalog, _models, _platform);
        overlay.CloseRequested += (_, _) => Reload();
        _shell.ShowOverlay(overlay);
    }
}

/// <summary>A variable file: name with a BUILT-IN badge, its path, and Remove for files that are not built in.</summary>
public sealed partial class VariableFileRowViewModel(string name, bool isBuiltIn, string path, Action<VariableFileRowViewModel> remove)
{
    public string Name { get; } = name;
    public bool IsBuiltIn { get; } = isBuiltIn;
    public string Path { get; } = path;
    public bool CanRemove => !IsBuiltIn;

    [RelayCommand] private void Remove() => remove(this);
}
