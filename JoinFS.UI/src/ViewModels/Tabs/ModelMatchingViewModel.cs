/*
 * Keeps a filtered table of model-substitution rules in step with the catalog. Refresh rebuilds
 * the visible rows from the catalog's rules, reusing cached row view models keyed by original
 * model, then reconciles the bound Rows collection. It runs on construction, on filter change,
 * when the tab is shown, and after a row is edited or removed through EditAsync or Remove.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Models;
using JoinFS.UI.Services;
using JoinFS.UI.ViewModels.Overlays;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// Table: model file -&gt; substitute.
/// </summary>
public sealed partial class ModelMatchingViewModel : ObservableObject, IShownAware
{
    private readonly IModelCatalog _catalog;
    private readonly IShell _shell;

    /// <summary>
    /// Caches every row by original model, including rows hidden by the filter, so rows survive
    /// refreshes.
    /// </summary>
    private readonly Dictionary<string, ModelRuleRowViewModel> _rowsByOriginal = new();

    public ObservableCollection<ModelRuleRowViewModel> Rows { get; }
        = new ObservableCollection<ModelRuleRowViewModel>();

    [ObservableProperty] private string _scanStatus = "";
    [ObservableProperty] private string _filter = "";
    [ObservableProperty] private bool _isEmpty;
    private string[] _filterWords = Array.Empty<string>();

    public ModelMatchingViewModel(IModelCatalog catalog, IShell shell)
    {
        _catalog = catalog;
        _shell = shell;
        Refresh();
    }

    partial void OnFilterChanged(string value)
    {
        // An empty filter yields no words, and All over no words is true, so every rule matches.
        _filterWords = value.Split(' ',
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        Refresh();
    }

    private bool Matches(ModelRule rule) =>
        _filterWords.All(w =>
            rule.Original.Contains(w, StringComparison.CurrentCultureIgnoreCase) ||
            rule.Substitute.Contains(w, StringComparison.CurrentCultureIgnoreCase));

    /// <summary>Substitutes set elsewhere (the Objects tab) and new scans show when the tab opens.</summary>
    public void OnShown() => Refresh();

    public void Refresh()
    {
        var visible = new List<ModelRuleRowViewModel>();
        var seen = new HashSet<string>();

        foreach (var rule in _catalog.GetRules())
        {
            // When the catalog repeats an original, only its first rule is used.
            if (!seen.Add(rule.Original)) continue;
            // A cached row is reused only while its removable flag still equals the rule being
            // non-default; otherwise a new row replaces it.
            if (_rowsByOriginal.TryGetValue(rule.Original, out var existing) &&
                existing.IsRemovable == !rule.IsDefault)
            {
                existing.Update(rule);
            }
            else
            {
                _rowsByOriginal[rule.Original] = existing = new ModelRuleRowViewModel(rule, this);
            }
            if (Matches(rule)) visible.Add(existing);
        }

        // ToList copies the keys first, because removing from the dictionary while enumerating it
        // would throw.
        foreach (var gone in _rowsByOriginal.Keys.Except(seen).ToList())
            _rowsByOriginal.Remove(gone);

        CollectionSync.Reconcile(Rows, visible);
        IsEmpty = visible.Count == 0;
        ScanStatus = _catalog.ScanStatus;
    }

    internal async Task EditAsync(ModelRuleRowViewModel row)
    {
        var target = new ModelTarget(row.Original);
        var current = await _catalog.GetCurrentAsync(target);
        var overlay = new SubstituteViewModel(target, current, _catalog);
        // Refreshes after the overlay closes so a saved substitute shows in the table.
        overlay.CloseRequested += (_, _) => Refresh();
        _shell.ShowOverlay(overlay);
    }

    internal void Remove(ModelRuleRowViewModel row)
    {
        _catalog.ClearSubstitute(new ModelTarget(row.Original));
        Refresh();
    }
}
