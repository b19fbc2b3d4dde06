using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// Raises or lowers one model in steps of 5 and 50 cm; Off sets it back. The offset is kept per
/// model by the simulator link, so every aircraft shown with the model moves.
/// </summary>
public sealed partial class AdjustHeightViewModel : OverlayViewModel
{
    private readonly ISimulatorLink _simulator;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AdjustmentText))]
    private int _offset;

    public AdjustHeightViewModel(string model, ISimulatorLink simulator)
    {
        ModelName = model;
        _simulator = simulator;
        _offset = simulator.GetHeightOffset(model);
    }

    public override string Title => Loc.T("Adjust Height");

    public string ModelName { get; }

    /// <summary>Such as "+50 cm" or "-5 cm"; "Off" at 0.</summary>
    public string AdjustmentText => Offset == 0 ? Loc.T("Off") : Loc.F("{0:+0;-0} cm", Offset);

    partial void OnOffsetChanged(int value) => _simulator.SetHeightOffset(ModelName, value);

    [RelayCommand] private void RaiseLarge() => Offset += 50;
    [RelayCommand] private void RaiseSmall() => Offset += 5;
    [RelayCommand] private void Reset() => Offset = 0;
    [RelayCommand] private void LowerSmall() => Offset -= 5;
    [RelayCommand] private void LowerLarge() => Offset -= 50;
}
