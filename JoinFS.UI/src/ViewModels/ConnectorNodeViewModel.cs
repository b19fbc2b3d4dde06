using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels;

/// <summary>A connector-bar node: the state of its link, refreshed on Poll, and what a click does.</summary>
public sealed partial class ConnectorNodeViewModel : ObservableObject
{
    private readonly IConnectionLink _link;

    public ConnectorNodeViewModel(IConnectionLink link, ICommand command)
    {
        _link = link;
        Command = command;
        _state = link.State;
    }

    public ICommand Command { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsConnected), nameof(IsConnecting), nameof(IsIdle), nameof(StateText))]
    private ConnectionState _state;

    [ObservableProperty] private bool _isVisible = true;

    public bool IsConnected => State == ConnectionState.Connected;
    public bool IsConnecting => State == ConnectionState.Connecting;
    /// <summary>Neither connected nor connecting.</summary>
    public bool IsIdle => State == ConnectionState.Disconnected;

    public string StateText => State switch
    {
        ConnectionState.Connected => Loc.T("Connected"),
        ConnectionState.Connecting => Loc.T("Connecting…"),
        _ => Loc.T("Not connected"),
    };

    public void Poll()
    {
        _link.Poll();
        Refresh();
    }

    /// <summary>Reads the state after a request changed it.</summary>
    public void Refresh() => State = _link.State;
}
