using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>The transport buttons' tooltips.</summary>
public sealed record RecorderTips(string Record, string Play, string Stop, string Overdub);

/// <summary>
/// The Recorder tab: opens, adds and saves recordings, records the ticked simulator aircraft and
/// plays the loaded ones back into the simulator, on <see cref="Recorder"/>.
/// </summary>
public sealed partial class RecorderViewModel : ObservableObject, IPolled
{
    private static readonly string[] Patterns = ["*.jfs2", "*.jfs"];

    private readonly AppServices _services;
    private readonly Recorder _recorder;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private TimeSpan _lastPoll;
    private readonly Dictionary<string, RecordItemViewModel> _recordRows = new();
    private readonly Dictionary<string, LoadedAircraftViewModel> _loadedRows = new();
    private double _playheadFraction;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(OpenCommand), nameof(AddCommand), nameof(TrimStartCommand), nameof(TrimEndCommand))]
    private bool _isRecording;
    [ObservableProperty] private bool _isPlaying;
    [ObservableProperty] private bool _isOverdubbing;
    [ObservableProperty] private bool _isLooping;
    [ObservableProperty] private bool _canSeek;
    [ObservableProperty] private string _positionText = Time(0);
    [ObservableProperty] private string _lengthText = Time(0);
    [ObservableProperty] private string _loadedTitle = "";
    [ObservableProperty] private string _statusMessage = "";
    [ObservableProperty] private RecorderTips _tips = null!;

    public RecorderViewModel(AppServices services)
    {
        _services = services;
        _recorder = new Recorder(services.Simulator, "JoinFS " + services.AppInfo.Version);
        SyncRecordItems();
        Update();
    }

    public ObservableCollection<RecordItemViewModel> RecordItems { get; } = new();

    public ObservableCollection<LoadedAircraftViewModel> LoadedAircraft { get; } = new();

    /// <summary>The playhead over the recording's length; the seek bar sets it.</summary>
    public double PlayheadFraction
    {
        get => _playheadFraction;
        set
        {
            _recorder.Seek(value * _recorder.EndTime);
            Update();
        }
    }

    public void Poll()
    {
        var now = _clock.Elapsed;
        _recorder.Advance((now - _lastPoll).TotalSeconds);
        _lastPoll = now;
        SyncRecordItems();
        Update();
    }

    private bool CanEdit => !IsRecording;

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private Task OpenAsync() => LoadAsync(add: false);

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private Task AddAsync() => LoadAsync(add: true);

    private async Task LoadAsync(bool add)
    {
        var paths = await _services.Platform.PickFilesAsync(
            Loc.T(add ? "Add recordings" : "Open recording"), add, Patterns);
        foreach (var path in paths)
        {
            try
            {
                StatusMessage = string.Join(" ", _recorder.Open(path, add));
            }
            catch (Exception error) when (error is InvalidOperationException or InvalidDataException or IOException or UnauthorizedAccessException)
            {
                // The loader's message; the loaded recording stays as it was.
                StatusMessage = error.Message;
                break;
            }
        }
        Update();
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (!_recorder.HasSelection)
        {
            StatusMessage = Loc.T("Nothing to save: tick the loaded aircraft to save.");
            return;
        }
        var path = await _services.Platform.PickSaveFileAsync(Loc.T("Save recording"), "Recording.jfs2");
        if (path is null) return;
        var log = new List<string>();
        try
        {
            var result = _recorder.Save(path, log.Add);
            StatusMessage = Loc.F("Saved {0} aircraft to {1}.", result.Tracks, Path.GetFileName(path));
        }
        catch (Exception error) when (error is InvalidOperationException or IOException or UnauthorizedAccessException)
        {
            StatusMessage = string.Join(" ", log.Prepend(error.Message));
        }
    }

    [RelayCommand]
    private void Record() => ToggleRecording(overdub: false);

    [RelayCommand]
    private void Overdub() => ToggleRecording(overdub: true);

    private void ToggleRecording(bool overdub)
    {
        if (_recorder.Recording) _recorder.StopRecording();
        else
        {
            StatusMessage = "";
            var ticked = _services.Simulator.GetAircraft().Where(a => _recordRows.TryGetValue(a.Id, out var row) && row.IsSelected);
            _recorder.StartRecording(ticked, overdub);
        }
        Update();
    }

    [RelayCommand]
    private void Play()
    {
        _recorder.Play();
        Update();
    }

    [RelayCommand]
    private void Stop()
    {
        _recorder.Stop();
        Update();
    }

    [RelayCommand]
    private void Loop() => IsLooping = !IsLooping;

    partial void OnIsLoopingChanged(bool value) => _recorder.Loop = value;

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void TrimStart()
    {
        _recorder.TrimStart();
        Update();
    }

    [RelayCommand(CanExecute = nameof(CanEdit))]
    private void TrimEnd()
    {
        _recorder.TrimEnd();
        Update();
    }

    /// <summary>The simulator's aircraft, but not the played-back ones.</summary>
    private void SyncRecordItems()
    {
        var rows = new List<RecordItemViewModel>();
        foreach (var aircraft in _services.Simulator.GetAircraft())
        {
            if (aircraft.Source == AircraftSource.Recorded) continue;
            if (_recordRows.TryGetValue(aircraft.Id, out var row)) row.Update(aircraft);
            else _recordRows[aircraft.Id] = row = new RecordItemViewModel(aircraft);
            rows.Add(row);
        }
        foreach (var gone in _recordRows.Keys.Except(rows.Select(r => r.Id)).ToList()) _recordRows.Remove(gone);
        CollectionSync.Reconcile(RecordItems, rows);
    }

    private void Update()
    {
        var status = _recorder.Status;
        IsRecording = status.Recording;
        IsOverdubbing = _recorder.Overdubbing;
        IsPlaying = status.Playing && !status.Paused;
        CanSeek = !status.Empty && !status.Recording;
        PositionText = Time(status.Time);
        LengthText = Time(status.EndTime);
        SetProperty(ref _playheadFraction, status.EndTime > 0 ? status.Time / status.EndTime : 0, nameof(PlayheadFraction));
        LoadedTitle = _recorder.Title.Length > 0 ? _recorder.Title : Loc.T("No recording loaded");
        Tips = new RecorderTips(
            Loc.T(IsRecording && !IsOverdubbing ? "Stop recording" : "Record the ticked aircraft"),
            Loc.T(IsPlaying ? "Pause" : "Play"),
            Loc.T("Stop and go back to the start"),
            Loc.T(IsOverdubbing ? "Stop overdubbing" : "Record the ticked aircraft while the recording plays"));

        var rows = new List<LoadedAircraftViewModel>();
        foreach (var aircraft in _recorder.Aircraft)
        {
            if (_loadedRows.TryGetValue(aircraft.Id, out var row)) row.Update(aircraft);
            else _loadedRows[aircraft.Id] = row = new LoadedAircraftViewModel(aircraft, _recorder);
            rows.Add(row);
        }
        foreach (var gone in _loadedRows.Keys.Except(rows.Select(r => r.Id)).ToList()) _loadedRows.Remove(gone);
        CollectionSync.Reconcile(LoadedAircraft, rows);
    }

    private static string Time(double seconds) =>
        TimeSpan.FromSeconds(Math.Floor(seconds)).ToString(seconds >= 3600 ? @"h\:mm\:ss" : @"m\:ss");
}
