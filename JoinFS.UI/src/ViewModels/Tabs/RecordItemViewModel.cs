using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// One simulator aircraft in "Aircraft to record"; the ticked ones are recorded. The user's own
/// aircraft starts ticked.
/// </summary>
public sealed partial class RecordItemViewModel : ObservableObject
{
    [ObservableProperty] private string _callsign;
    [ObservableProperty] private string _model;
    [ObservableProperty] private bool _isSelected;

    public RecordItemViewModel(AircraftInfo aircraft)
    {
        Id = aircraft.Id;
        _callsign = aircraft.Callsign;
        _model = aircraft.Model;
        _isSelected = aircraft.Source == AircraftSource.User;
    }

    public string Id { get; }

    public void Update(AircraftInfo aircraft)
    {
        Callsign = aircraft.Callsign;
        Model = aircraft.Model;
    }
}
