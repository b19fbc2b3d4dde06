using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels;

/// <summary>The user's own identity (nickname, SimBrief username) and the deferred first scan, kept in the settings store.</summary>
public sealed partial class ProfileViewModel : ObservableObject
{
    private readonly ISettingsStore _store;

    public ProfileViewModel(ISettingsStore store)
    {
        _store = store;
        var settings = store.Load();
        _nickname = settings.Nickname;
        _simbriefUsername = settings.SimbriefUsername;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNickname))]
    private string _nickname;

    [ObservableProperty] private string _simbriefUsername;

    /// <summary>False until onboarding is finished.</summary>
    public bool HasNickname => Nickname.Length > 0;

    partial void OnNicknameChanged(string value) => Save(s => s.Nickname = value);

    partial void OnSimbriefUsernameChanged(string value) => Save(s => s.SimbriefUsername = value);

    /// <summary>A null username means the user does not use SimBrief.</summary>
    public void CompleteOnboarding(string nickname, string? simbriefUsername)
    {
        Nickname = nickname.Trim();
        SimbriefUsername = simbriefUsername?.Trim() ?? "";
    }

    /// <summary>Set when the first model scan waits for the next successful simulator connect.</summary>
    public bool ModelScanOnConnect
    {
        get => _store.Load().ModelScanOnConnect;
        set
        {
            if (value == ModelScanOnConnect) return;
            Save(s => s.ModelScanOnConnect = value);
            OnPropertyChanged();
        }
    }

    private void Save(System.Action<UserSettings> change)
    {
        var settings = _store.Load();
        change(settings);
        _store.Save(settings);
    }
}
