/*
 * Mirrors the engine monitor's log for the view. Poll appends the source lines not yet shown and
 * refreshes the frame-rate text. The two log switches read and write the monitor directly. The
 * statistics commands have the monitor write to its log, then poll at once so the new lines
 * appear.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// The engine's log as it grows, what it logs (network traffic, variables), and the statistics it
/// can write to it on request.
/// </summary>
public sealed partial class MonitorViewModel : ObservableObject, IPolled
{
    private readonly IMonitorSource _monitor;
    private readonly IPlatform _platform;

    [ObservableProperty] private string _logInfo = "";
    [ObservableProperty] private string _statusText = "";

    public MonitorViewModel(AppServices services)
    {
        _monitor = services.Monitor;
        _platform = services.Platform;
        // Fills the list with the log as it stands at creation.
        Poll();
    }

    public ObservableCollection<string> LogLines { get; } = new();

    public bool LogNetwork
    {
        get => _monitor.ShowNetwork;
        set
        {
            _monitor.ShowNetwork = value;
            // The value lives in the monitor, not in a generated field, so the change is raised by
            // hand.
            OnPropertyChanged();
        }
    }

    public bool LogVariables
    {
        get => _monitor.ShowVariables;
        set
        {
            _monitor.ShowVariables = value;
            OnPropertyChanged();
        }
    }

    /// <summary>The log only grows, so lines past those shown are the new ones.</summary>
    public void Poll()
    {
        var lines = _monitor.GetLogLines();
        // With 3 lines shown and 5 in the source, only lines[3] and lines[4] are added.
        for (var i = LogLines.Count; i < lines.Count; i++) LogLines.Add(lines[i]);
        // No frame rate reported leaves the text empty.
        LogInfo = _monitor.FramesPerSecond is { } fps ? Loc.F("{0} frames per second", fps) : "";
    }

    [RelayCommand]
    private void NodeStatistics()
    {
        _monitor.WriteNodeStatistics();
        Poll();
    }

    [RelayCommand]
    private void ReceivedPackets()
    {
        _monitor.WritePacketStatistics();
        Poll();
    }

    [RelayCommand]
    private void ViewLogs()
    {
        var files = _monitor.LogFiles;
        // A successful open clears any earlier "no log files" message.
        StatusText = files.Count == 0 ? Loc.T("There are no log files yet.") : "";
        foreach (var file in files) _platform.OpenFile(file);
    }
}
