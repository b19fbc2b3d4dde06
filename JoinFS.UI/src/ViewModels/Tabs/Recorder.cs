using JoinFS.Net;
using JoinFS.Recording;
using JoinFS.UI.Localization;
using JoinFS.UI.Models;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// The recorder behind the Recorder tab: the loaded recording as a list of scene tracks and a
/// playhead in seconds. Files are read and written, and tracks cut, by the recording library.
/// While playing, each selected track's state at the playhead is shown through the simulator link;
/// while recording, every <see cref="Advance"/> adds a position frame to each recorded aircraft.
/// </summary>
public sealed class Recorder
{
    /// <summary>Positions keep latitude, longitude and heading in radians and altitude in metres.</summary>
    private const double FeetPerMetre = 1 / 0.3048;

    private sealed class Entry(string id, SceneTrack track)
    {
        public string Id { get; } = id;
        public SceneTrack Track { get; set; } = track;
        /// <summary>Only tracks that can be played start selected.</summary>
        public bool Selected { get; set; } = Plays(track);
    }

    private readonly ISimulatorLink _simulator;
    private readonly string _app;
    private readonly List<Entry> _entries = new();
    /// <summary>The aircraft being recorded, by simulator aircraft id.</summary>
    private readonly Dictionary<string, Entry> _live = new();
    private HashSet<string> _shown = new();
    private int _nextId;
    private double _time;
    private bool _playing;
    private bool _paused;
    private DateTime _startUtc = DateTime.UtcNow;

    public Recorder(ISimulatorLink simulator, string app)
    {
        _simulator = simulator;
        _app = app;
    }

    /// <summary>The loaded files' names; empty when nothing is loaded.</summary>
    public string Title { get; private set; } = "";
    public bool Loop { get; set; }
    public bool Recording { get; private set; }
    /// <summary>Recording while the loaded tracks play.</summary>
    public bool Overdubbing { get; private set; }

    /// <summary>The last frame's time over all tracks.</summary>
    public double EndTime => _entries.Count == 0 ? 0 : _entries.Max(e => e.Track.Frames.Count == 0 ? 0 : e.Track.Frames[^1].Time);

    public RecorderStatus Status => new(Recording, _playing, _paused, _entries.Count == 0, _time, EndTime);

    /// <summary>Every loaded track; a track with no aircraft position (an object) is skipped by playback and Save.</summary>
    public IReadOnlyList<RecordedAircraft> Aircraft =>
        _entries.Select(e => new RecordedAircraft(e.Track.Identity.Callsign ?? "", e.Track.Identity.Model ?? "", e.Id, !Plays(e.Track))).ToList();

    public void Select(string id, bool selected)
    {
        var entry = _entries.Find(e => e.Id == id);
        if (entry != null) entry.Selected = selected && Plays(entry.Track);
    }

    /// <summary>
    /// Reads a .jfs2 or an old-format recording and loads its tracks, after the loaded ones when
    /// <paramref name="add"/>. The loader's exception passes through and the loaded recording stays.
    /// Returns the loader's warnings.
    /// </summary>
    public IReadOnlyList<string> Open(string path, bool add)
    {
        Jfs2Scene scene;
        using (var stream = File.OpenRead(path))
        {
            scene = Path.GetExtension(path).Equals(".jfs2", StringComparison.OrdinalIgnoreCase)
                ? Jfs2Scene.Load(stream)
                : LegacyJfsImporter.Read(stream, File.GetLastWriteTimeUtc(path)).Scene;
        }
        if (!add)
        {
            Stop();
            _entries.Clear();
            Title = "";
        }
        if (_entries.Count == 0) _startUtc = scene.StartUtc;
        foreach (var track in scene.Tracks) _entries.Add(new Entry("rec-" + ++_nextId, track));
        var name = Path.GetFileName(path);
        Title = Title.Length == 0 ? name : Title + " + " + name;
        Show();
        return scene.Warnings;
    }

    /// <summary>Writes the selected tracks to a .jfs2 file.</summary>
    public Jfs2SceneWriter.Result Save(string path, Action<string> log) =>
        Jfs2SceneWriter.Write(path, _entries.Where(e => e.Selected).Select(e => e.Track).ToList(), _app, _startUtc, log);

    public bool HasSelection => _entries.Exists(e => e.Selected);

    /// <summary>Play, pause or resume.</summary>
    public void Play()
    {
        if (_playing)
        {
            _paused = !_paused;
            return;
        }
        if (_entries.Count == 0) return;
        if (_time >= EndTime) _time = 0;
        _playing = true;
        _paused = false;
        Show();
    }

    /// <summary>Ends recording and playback and takes the playhead back to the start.</summary>
    public void Stop()
    {
        Recording = Overdubbing = false;
        _live.Clear();
        _playing = _paused = false;
        _time = 0;
        Show();
    }

    public void Seek(double time)
    {
        if (Recording) return;
        _time = Math.Clamp(time, 0, EndTime);
        Show();
    }

    /// <summary>
    /// Records <paramref name="aircraft"/> (those with a position) into new tracks: a plain recording
    /// replaces the loaded one and starts at zero, an overdub plays the loaded one and records at its
    /// playhead.
    /// </summary>
    public void StartRecording(IEnumerable<AircraftInfo> aircraft, bool overdub)
    {
        if (!overdub)
        {
            Stop();
            _entries.Clear();
            Title = "";
            _startUtc = DateTime.UtcNow;
        }
        else if (_entries.Count == 0) _startUtc = DateTime.UtcNow;
        if (overdub && (!_playing || _paused)) Play();
        foreach (var a in aircraft)
        {
            if (a.Latitude is null || a.Longitude is null) continue;
            var track = new SceneTrack
            {
                Id = (uint)(_nextId + 1),
                Owner = a.Source == AircraftSource.Network ? TrackOwner.Network : TrackOwner.Local,
                Simulator = _simulator.SimulatorName,
                Identity = new IdentityUpdate
                {
                    IsAircraft = true, IsPlane = true, Callsign = a.Callsign, Model = a.Model, Livery = "", IcaoType = "",
                    IcaoAirline = "", Registration = "", FlightNumber = "", ClassCode = "", Wtc = "",
                },
            };
            track.Frames.Add(Frame(a));
            var entry = new Entry("rec-" + ++_nextId, track);
            _entries.Add(entry);
            _live[a.Id] = entry;
        }
        if (Title.Length == 0) Title = Loc.T("New recording");
        Recording = true;
        Overdubbing = overdub;
    }

    /// <summary>Ends recording; an overdub's playback goes on.</summary>
    public void StopRecording()
    {
        Recording = Overdubbing = false;
        _live.Clear();
    }

    /// <summary>Moves the playhead on by the time passed, records and shows the played aircraft.</summary>
    public void Advance(double seconds)
    {
        if (Recording || (_playing && !_paused)) _time += seconds;
        if (Recording)
        {
            foreach (var a in _simulator.GetAircraft())
            {
                if (_live.TryGetValue(a.Id, out var entry) && a.Latitude != null && a.Longitude != null) entry.Track.Frames.Add(Frame(a));
            }
        }
        // While recording, the end moves with the playhead, so playback neither loops nor ends.
        else if (_playing && _time >= EndTime)
        {
            if (Loop && EndTime > 0) _time %= EndTime;
            else
            {
                _time = EndTime;
                _playing = _paused = false;
            }
        }
        Show();
    }

    /// <summary>Cuts every track before the playhead (on copies) and moves the playhead to the new start.</summary>
    public void TrimStart()
    {
        var time = _time;
        Trim(track => track.TrimStart(time));
        _startUtc = _startUtc.AddSeconds(time);
        _time = 0;
        Show();
    }

    /// <summary>Cuts every track from the playhead on (on copies).</summary>
    public void TrimEnd()
    {
        var time = _time;
        Trim(track => track.TrimEnd(time));
        Show();
    }

    /// <summary>A track the cut leaves empty is dropped.</summary>
    private void Trim(Func<SceneTrack, bool> cut)
    {
        if (Recording) return;
        foreach (var entry in _entries.ToList())
        {
            var copy = entry.Track.Copy();
            if (cut(copy)) entry.Track = copy;
            else _entries.Remove(entry);
        }
    }

    /// <summary>Hands the playing tracks' state at the playhead to the simulator and removes the others.</summary>
    private void Show()
    {
        var showing = new HashSet<string>();
        if (_playing)
        {
            foreach (var entry in _entries)
            {
                if (!entry.Selected || _live.ContainsValue(entry) || !entry.Track.ShownAt(_time)) continue;
                var state = entry.Track.StateAt(_time);
                if (state.Position is not ScenePositionFrame frame) continue;
                _simulator.ShowRecorded(Info(entry, state.Identity, frame.Position));
                showing.Add(entry.Id);
            }
        }
        foreach (var id in _shown.Except(showing)) _simulator.RemoveRecorded(id);
        _shown = showing;
    }

    private ScenePositionFrame Frame(AircraftInfo a) => new(_time, new PositionUpdate
    {
        Latitude = a.Latitude!.Value * Math.PI / 180,
        Longitude = a.Longitude!.Value * Math.PI / 180,
        Altitude = a.Altitude / FeetPerMetre,
        Heading = (float)(a.Heading * Math.PI / 180),
        StaticCgToGround = float.NaN,
    });

    private static AircraftInfo Info(Entry entry, IdentityUpdate identity, PositionUpdate position) => new()
    {
        Id = entry.Id,
        Callsign = identity.Callsign ?? "",
        Source = AircraftSource.Recorded,
        Owner = "Recorded",
        Simulator = entry.Track.Simulator,
        OriginalModel = identity.Model ?? "",
        Model = identity.Model ?? "",
        Latitude = position.Latitude * 180 / Math.PI,
        Longitude = position.Longitude * 180 / Math.PI,
        Altitude = position.Altitude * FeetPerMetre,
        Heading = (position.Heading * 180 / Math.PI % 360 + 360) % 360,
    };

    private static bool Plays(SceneTrack track) => track.Frames.Exists(f => f is ScenePositionFrame);
}
