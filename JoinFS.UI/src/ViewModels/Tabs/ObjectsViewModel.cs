using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;
using JoinFS.UI.ViewModels.Overlays;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// The simulator's objects. Ignored ones (by owner or by model) are hidden unless ListIgnored is
/// set; Group by model keeps objects of one model together, in the header's order within each.
/// The expanded row is the selected one that Substitute works on.
/// </summary>
public sealed partial class ObjectsViewModel : ObservableObject, IPolled
{
    private readonly ISimulatorLink _simulator;
    private readonly IModelCatalog _catalog;
    private readonly IShell _shell;
    private readonly Dictionary<string, ObjectRowViewModel> _rows = new();
    private readonly SortController<ObjectRowViewModel> _sort;

    public ObjectsViewModel(AppServices services, IShell shell)
    {
        _simulator = services.Simulator;
        _catalog = services.Models;
        _shell = shell;
        _sort = new SortController<ObjectRowViewModel>(Rebuild, "title");
        TitleSort = _sort.Add("title", Loc.T("Title"), r => r.Title);
        TechSort = _sort.Add("tech", Loc.T("Technical Name"), r => r.TechName);
        KindSort = _sort.Add("kind", Loc.T("Kind"), r => r.Kind);
        LatSort = _sort.Add("lat", Loc.T("Lat"), r => r.Latitude);
        LonSort = _sort.Add("lon", Loc.T("Lon"), r => r.Longitude);
        Poll();
    }

    public SortColumn TitleSort { get; }
    public SortColumn TechSort { get; }
    public SortColumn KindSort { get; }
    public SortColumn LatSort { get; }
    public SortColumn LonSort { get; }

    public ObservableCollection<ObjectRowViewModel> VisibleRows { get; } = new();

    [ObservableProperty] private bool _groupByModel;
    [ObservableProperty] private bool _listIgnored;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(SubstituteCommand))]
    private ObjectRowViewModel? _selected;

    partial void OnGroupByModelChanged(bool value) => Rebuild();

    partial void OnListIgnoredChanged(bool value) => Rebuild();

    /// <summary>Reads the objects again, keeping the rows of those still there.</summary>
    public void Poll()
    {
        var seen = new HashSet<string>();
        foreach (var info in _simulator.GetObjects())
        {
            if (!seen.Add(info.Id)) continue;
            if (_rows.TryGetValue(info.Id, out var row)) row.Update(info);
            else _rows[info.Id] = new ObjectRowViewModel(info, this);
        }
        foreach (var gone in _rows.Keys.Except(seen).ToList())
            _rows.Remove(gone);
        Rebuild();
    }

    private void Rebuild()
    {
        var rows = _sort.Apply(_rows.Values.Where(r => ListIgnored || !r.IsIgnored));
        // OrderBy is stable, so the header's order holds within each model.
        if (GroupByModel) rows = rows.OrderBy(r => r.TechName, StringComparer.CurrentCultureIgnoreCase);
        CollectionSync.Reconcile(VisibleRows, rows.ToList());
        if (Selected != null && !VisibleRows.Contains(Selected))
        {
            Selected.Expanded = false;
            Selected = null;
        }
    }

    /// <summary>One row is open at a time; opening it selects it.</summary>
    internal void Toggle(ObjectRowViewModel row)
    {
        var open = !row.Expanded;
        if (Selected != null) Selected.Expanded = false;
        row.Expanded = open;
        Selected = open ? row : null;
    }

    internal void SetBroadcast(ObjectRowViewModel row, bool broadcast)
    {
        _simulator.SetBroadcast(row.Id, broadcast);
        Poll();
    }

    internal void SetOwnerIgnored(ObjectRowViewModel row, bool ignored)
    {
        _simulator.SetOwnerIgnored(row.Owner, ignored);
        Poll();
    }

    internal void SetModelIgnored(ObjectRowViewModel row, bool ignored)
    {
        _simulator.SetModelIgnored(row.TechName, ignored);
        Poll();
    }

    private bool CanSubstitute => Selected != null;

    [RelayCommand(CanExecute = nameof(CanSubstitute))]
    private Task Substitute() => OpenSubstituteAsync(Selected!);

    /// <summary>Opens the Substitute overlay for the object's model (its technical name).</summary>
    internal async Task OpenSubstituteAsync(ObjectRowViewModel row)
    {
        var target = new ModelTarget(row.TechName);
        var current = await _catalog.GetCurrentAsync(target);
        _shell.ShowOverlay(new SubstituteViewModel(target, current, _catalog));
    }
}
