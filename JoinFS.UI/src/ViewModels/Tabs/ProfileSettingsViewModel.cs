using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// Profile settings section: the nickname and the SimBrief username, each an info row whose Edit link
/// opens a field below it. Edits go straight to the shared profile, which keeps them.
/// </summary>
public sealed class ProfileSettingsViewModel : SettingsSectionViewModel
{
    internal ProfileSettingsViewModel(Action<SettingsSectionViewModel> toggle, ProfileViewModel profile)
        : base(Loc.T("Profile"), toggle)
    {
        Rows =
        [
            new ProfileFieldViewModel(profile, nameof(ProfileViewModel.Nickname), Loc.T("Nickname"), Loc.T("Your name in the session"),
                () => profile.Nickname, v => profile.Nickname = v),
            new ProfileFieldViewModel(profile, nameof(ProfileViewModel.SimbriefUsername), Loc.T("SimBrief username"), Loc.T("Not used"),
                () => profile.SimbriefUsername, v => profile.SimbriefUsername = v),
        ];
    }

    public IReadOnlyList<ProfileFieldViewModel> Rows { get; }
}

/// <summary>One profile value: shown as an info row, edited in the field that <see cref="EditCommand"/> opens and closes.</summary>
public sealed partial class ProfileFieldViewModel : ObservableObject
{
    private readonly Func<string> _get;
    private readonly Action<string> _set;

    internal ProfileFieldViewModel(ProfileViewModel profile, string property, string label, string watermark,
        Func<string> get, Action<string> set)
    {
        Label = label;
        Watermark = watermark;
        _get = get;
        _set = set;
        // A change made elsewhere (onboarding) shows here too.
        profile.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == property) OnPropertyChanged(nameof(Value));
        };
    }

    public string Label { get; }

    public string Watermark { get; }

    public string Value
    {
        get => _get();
        set => _set(value);
    }

    [ObservableProperty] private bool _isEditing;

    [RelayCommand] private void Edit() => IsEditing = !IsEditing;
}
