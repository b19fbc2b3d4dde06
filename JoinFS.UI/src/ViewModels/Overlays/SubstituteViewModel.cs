using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// Chooses what is shown for one model: OK sets the picked model as its substitute, Use Original
/// sets the model itself, and closing (Cancel) leaves the table as it was.
/// </summary>
public sealed partial class SubstituteViewModel : OverlayViewModel
{
    private readonly ModelTarget _target;
    private readonly IModelCatalog _catalog;

    public SubstituteViewModel(ModelTarget target, ModelInfo? current, IModelCatalog catalog)
    {
        _target = target;
        _catalog = catalog;
        Picker = new ModelPickerViewModel(catalog.GetModels(), current);
    }

    public override string Title => Loc.T("Substitute Model");

    public string ModelToReplace => _target.Original;

    public ModelPickerViewModel Picker { get; }

    [RelayCommand]
    private void Ok()
    {
        // With nothing picked (no models known) OK only closes.
        if (Picker.Selected is { } model) _catalog.SetSubstitute(_target, model.Title);
        Close();
    }

    [RelayCommand]
    private void UseOriginal()
    {
        _catalog.SetSubstitute(_target, _target.Original);
        Close();
    }
}
