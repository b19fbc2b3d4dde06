/*
 * Shows a password prompt for a named hub and passes the typed text to the callback the caller
 * supplied.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;

namespace JoinFS.UI.ViewModels.Overlays;

/// <summary>Asks for a hub's password; Join closes the prompt, then hands the password on.</summary>
public sealed partial class PasswordPromptViewModel : OverlayViewModel
{
    private readonly Action<string> _join;

    public PasswordPromptViewModel(string hubName, Action<string> join)
    {
        Message = Loc.F("{0} needs a password to join.", hubName);
        _join = join;
    }

    public override string Title => Loc.T("Password required");
    public string Message { get; }

    [ObservableProperty] private string _password = "";

    [RelayCommand]
    private void Confirm()
    {
        Close();
        // The text is passed on as typed, even when empty; the callback does the retry and reports
        // the outcome.
        _join(Password);
    }
}
