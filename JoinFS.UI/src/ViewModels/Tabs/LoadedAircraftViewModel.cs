using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// One track of the loaded recording; the ticked ones are played and saved. A skipped track (one
/// with no aircraft position, such as an object) cannot be ticked and its tooltip says why.
/// </summary>
public sealed partial class LoadedAircraftViewModel : ObservableObject
{
    private readonly Recorder _recorder;

    [ObservableProperty] private string _callsign;
    [ObservableProperty] private string _model;
    [ObservableProperty] private bool _isSelected;
    [ObservableProperty] private bool _canSelect;
    [ObservableProperty] private string? _toolTipText;

    public LoadedAircraftViewModel(RecordedAircraft aircraft, Recorder recorder)
    {
        _recorder = recorder;
        Id = aircraft.Id;
        _callsign = aircraft.Callsign;
        _model = aircraft.Model;
        _isSelected = !aircraft.Skipped;
        Update(aircraft);
    }

    public string Id { get; }

    public void Update(RecordedAircraft aircraft)
    {
        Callsign = aircraft.Callsign;
        Model = aircraft.Model;
        CanSelect = !aircraft.Skipped;
        ToolTipText = aircraft.Skipped ? Loc.T("Skipped: this track holds no aircraft positions, so it is not played or saved.") : null;
    }

    partial void OnIsSelectedChanged(bool value) => _recorder.Select(Id, value);
}
