/*
 * Tells the user a newer version exists and offers a localized download button. Download opens the
 * update's URL through the platform service and closes the overlay, and closing calls the caller's
 * callback.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

public sealed partial class UpdateAvailableViewModel : OverlayViewModel
{
    private readonly UpdateInfo _update;
    private readonly IPlatform _platform;
    private readonly Action _onClosed;

    public UpdateAvailableViewModel(UpdateInfo update, IPlatform platform, Action onClosed)
    {
        _update = update;
        _platform = platform;
        _onClosed = onClosed;
    }

    public override string Title => Loc.T("New version available");
    public string Message => Loc.T("A newer version of JoinFS is available.");
    /// <summary>
    /// For version 2.1, untranslated text reads "Download v2.1 →".
    /// </summary>
    public string DownloadText => Loc.F("Download v{0} →", _update.Version);

    /// <summary>
    /// The callback is invoked without a null check, so callers must pass one.
    /// </summary>
    protected override void OnClosing() => _onClosed();

    [RelayCommand]
    private void Download()
    {
        _platform.OpenUrl(_update.Url);
        Close();
    }
}
