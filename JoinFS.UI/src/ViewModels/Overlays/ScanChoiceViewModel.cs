using CommunityToolkit.Mvvm.ComponentModel;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>A folder, add-on or pack a scan overlay offers to tick; Key is what the scan is given.</summary>
public sealed partial class ScanChoiceViewModel(string key, string name, bool isSelected) : ObservableObject
{
    public string Key { get; } = key;

    public string Name { get; } = name;

    [ObservableProperty] private bool _isSelected = isSelected;
}
