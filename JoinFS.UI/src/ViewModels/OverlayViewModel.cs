using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace JoinFS.UI.ViewModels;

/// <summary>
/// Base of everything the shell shows over the page. Close runs OnClosing, then asks the host to take
/// the overlay away (CloseRequested), both before it returns.
/// </summary>
public abstract partial class OverlayViewModel : ObservableObject
{
    public abstract string Title { get; }

    /// <summary>A click outside the overlay closes it only when this is true.</summary>
    public virtual bool IsDismissable => true;

    public bool ShowClose => IsDismissable;

    public event EventHandler? CloseRequested;

    protected virtual void OnClosing()
    {
    }

    [RelayCommand]
    public void Close()
    {
        OnClosing();
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }
}
