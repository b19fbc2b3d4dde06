/*
 * Asks for a SimBrief username and fetches that user's latest flight plan through ISimBriefClient.
 * A found plan is handed to the callback and the overlay closes; no plan, or an error, leaves a
 * status line and keeps the prompt open for another try. A CancellationTokenSource lives only for
 * the length of a fetch, so that closing can cancel it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>
/// Fetches the latest flight plan of a SimBrief user (the profile's username, kept when it is
/// changed here) and hands it on. Closing, by Cancel or otherwise, stops a fetch under way.
/// </summary>
public sealed partial class SimbriefPromptViewModel : OverlayViewModel
{
    private readonly ISimBriefClient _client;
    private readonly ProfileViewModel _profile;
    private readonly Action<FlightPlanData> _loaded;
    /// <summary>
    /// Non-null only while a fetch runs; the finally block clears it.
    /// </summary>
    private CancellationTokenSource? _fetch;

    [ObservableProperty] private string _username;
    [ObservableProperty] private string _statusText = "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(FetchCommand))]
    private bool _isBusy;

    public SimbriefPromptViewModel(ISimBriefClient client, ProfileViewModel profile, Action<FlightPlanData> loaded)
    {
        _client = client;
        _profile = profile;
        _loaded = loaded;
        _username = profile.SimbriefUsername;
    }

    public override string Title => Loc.T("Load flight plan?");

    /// <summary>
    /// Disables Fetch while busy, so only one fetch runs at a time.
    /// </summary>
    private bool CanFetch => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanFetch))]
    private async Task FetchAsync()
    {
        var username = Username.Trim();
        if (username.Length == 0)
        {
            StatusText = Loc.T("Enter your SimBrief username first.");
            return;
        }
        // Saved before fetching, so the typed name is kept even when the fetch fails.
        _profile.SimbriefUsername = username;
        _fetch = new CancellationTokenSource();
        IsBusy = true;
        StatusText = Loc.T("Fetching your flight plan…");
        try
        {
            var plan = await _client.FetchAsync(username, true, _fetch.Token);
            if (plan == null)
            {
                StatusText = Loc.F("SimBrief has no flight plan for {0}.", username);
                return;
            }
            // The plan is handed on before Close, so the receiver has it by the time the overlay
            // leaves.
            _loaded(plan);
            Close();
        }
        catch (OperationCanceledException)
        {
            // Closed while fetching: nothing to load.
        }
        catch (Exception e)
        {
            // Any failure other than cancellation shows its message and leaves the prompt open.
            StatusText = Loc.F("SimBrief could not be reached: {0}", e.Message);
        }
        finally
        {
            IsBusy = false;
            _fetch = null;
        }
    }

    protected override void OnClosing() => _fetch?.Cancel();
}
