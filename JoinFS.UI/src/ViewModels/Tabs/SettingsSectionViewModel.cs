using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// One card of the Settings page: its header opens and closes it through the page, which keeps at
/// most one section open (<see cref="SettingsViewModel.OpenSection"/>).
/// </summary>
public abstract partial class SettingsSectionViewModel : ObservableObject
{
    private readonly Action<SettingsSectionViewModel> _toggle;

    protected SettingsSectionViewModel(string title, Action<SettingsSectionViewModel> toggle)
    {
        Title = title;
        _toggle = toggle;
    }

    public string Title { get; }

    [ObservableProperty] private bool _isOpen;

    [RelayCommand] private void Toggle() => _toggle(this);
}
