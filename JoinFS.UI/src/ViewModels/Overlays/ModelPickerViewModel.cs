using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Models;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// Picks an installed model by type, then variation. The filter words narrow the types to models
/// holding every word in their title, type or variation; a selection that drops out of a list is
/// replaced by the list's first entry.
/// </summary>
public sealed partial class ModelPickerViewModel : ObservableObject
{
    private readonly IReadOnlyList<ModelInfo> _models;
    private IReadOnlyList<ModelInfo> _matching;

    [ObservableProperty] private string _filterText = "";
    [ObservableProperty] private string? _selectedType;
    [ObservableProperty] private string? _selectedVariation;
    [ObservableProperty] private ModelInfo? _selected;

    /// <summary>Starts on <paramref name="current"/> when it is one of <paramref name="models"/>.</summary>
    public ModelPickerViewModel(IReadOnlyList<ModelInfo> models, ModelInfo? current)
    {
        _models = models;
        _matching = models;
        _selectedType = current?.Type;
        _selectedVariation = current?.Variation;
        ListTypes();
    }

    /// <summary>Kept in place (not replaced) so a picked entry stays picked while the list changes.</summary>
    public ObservableCollection<string> Types { get; } = new();

    public ObservableCollection<string> Variations { get; } = new();

    public bool HasModels => _models.Count > 0;

    /// <summary>The title of the chosen model; empty until a type and variation are picked.</summary>
    public string ReplacementModel => Selected?.Title ?? "";

    partial void OnFilterTextChanged(string value)
    {
        var words = value.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        _matching = _models.Where(m => words.All(w =>
            m.Title.Contains(w, StringComparison.CurrentCultureIgnoreCase) ||
            m.Type.Contains(w, StringComparison.CurrentCultureIgnoreCase) ||
            m.Variation.Contains(w, StringComparison.CurrentCultureIgnoreCase))).ToList();
        ListTypes();
    }

    partial void OnSelectedTypeChanged(string? value) => ListVariations();

    partial void OnSelectedVariationChanged(string? value) => Pick();

    partial void OnSelectedChanged(ModelInfo? value) => OnPropertyChanged(nameof(ReplacementModel));

    private void ListTypes()
    {
        CollectionSync.Reconcile(Types, _matching.Select(m => m.Type).Distinct()
            .Order(StringComparer.CurrentCultureIgnoreCase).ToList());
        if (SelectedType is null || !Types.Contains(SelectedType)) SelectedType = Types.FirstOrDefault();
        ListVariations();
    }

    private void ListVariations()
    {
        CollectionSync.Reconcile(Variations, _matching.Where(m => m.Type == SelectedType).Select(m => m.Variation)
            .Distinct().Order(StringComparer.CurrentCultureIgnoreCase).ToList());
        if (SelectedVariation is null || !Variations.Contains(SelectedVariation)) SelectedVariation = Variations.FirstOrDefault();
        Pick();
    }

    private void Pick() =>
        Selected = _matching.FirstOrDefault(m => m.Type == SelectedType && m.Variation == SelectedVariation);
}
