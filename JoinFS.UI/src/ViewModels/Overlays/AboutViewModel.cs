using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>Version, the update link when the checker reports one, documentation, copyright and credits.</summary>
public sealed partial class AboutViewModel : OverlayViewModel
{
    private readonly IAppInfo _appInfo;
    private readonly IPlatform _platform;
    private readonly UpdateInfo? _update;

    public AboutViewModel(IAppInfo appInfo, IUpdateChecker updates, IPlatform platform)
    {
        _appInfo = appInfo;
        _platform = platform;
        _update = updates.CheckForUpdate();
    }

    public override string Title => Loc.T("About JoinFS");

    public string VersionText => Loc.F("Version {0}", _appInfo.Version);

    public bool IsUpdateAvailable => _update != null;

    public string UpdateText => _update == null ? "" : Loc.F("Version {0} is available", _update.Version);

    public string CopyrightText => _appInfo.Copyright;

    public string CreditsText => Loc.T("Built with Avalonia and the CommunityToolkit MVVM library.");

    [RelayCommand]
    private void OpenUpdate()
    {
        // Does nothing when there is no offer, even if the command is run.
        if (_update != null) _platform.OpenUrl(_update.Url);
    }

    [RelayCommand]
    private void OpenDocumentation() => _platform.OpenUrl(_appInfo.DocumentationUrl);
}
