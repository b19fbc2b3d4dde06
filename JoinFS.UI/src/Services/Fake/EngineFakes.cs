using JoinFS.UI.Models;

namespace JoinFS.UI.Services.Fake;

/// <summary>Stands in for the engine's hub list: the sample hubs, with the user's ignore list kept in the settings.</summary>
public sealed class FakeHubDirectory(ISettingsStore settings) : IHubDirectory
{
    public IReadOnlyList<HubInfo> GetHubs()
    {
        var ignored = settings.Load().IgnoredHubs;
        return SampleData.Hubs.Select(h => h with { Ignored = ignored.Contains(h.Id) }).ToArray();
    }

    public void SetIgnored(string hubId, bool ignored)
    {
        var current = settings.Load();
        current.IgnoredHubs.Remove(hubId);
        if (ignored) current.IgnoredHubs.Add(hubId);
        settings.Save(current);
    }
}

/// <summary>
/// Stands in for the engine's network session: a join is accepted at once and connects on the next
/// Poll; hubs check the sample passwords; any mesh code or address joins. Peers are the sample ones.
/// </summary>
public sealed class FakeNetworkSession(IHubDirectory hubs) : INetworkSession
{
    private readonly Dictionary<string, PeerSettings> _peerSettings = new();

    public ConnectionState State { get; private set; }

    public JoinTarget? Current { get; private set; }

    public void Poll()
    {
        if (State == ConnectionState.Connecting) State = ConnectionState.Connected;
    }

    /// <summary>Leaves the session.</summary>
    public void Reset()
    {
        State = ConnectionState.Disconnected;
        Current = null;
    }

    public JoinResult Join(JoinTarget target, string? password = null)
    {
        if (target.Kind == JoinKind.Hub)
        {
            var hub = hubs.GetHubs().FirstOrDefault(h => h.Id == target.Value);
            if (hub == null || !hub.CanJoin || hub.Status == HubStatus.Offline) return JoinResult.NotFound;
            if (SampleData.HubPasswords.TryGetValue(hub.Id, out var expected))
            {
                if (password == null) return JoinResult.PasswordRequired;
                if (password != expected) return JoinResult.WrongPassword;
            }
        }
        else if (string.IsNullOrWhiteSpace(target.Value)) return JoinResult.NotFound;
        // Joining somewhere else leaves the current session first.
        Current = target;
        State = ConnectionState.Connecting;
        return JoinResult.Joined;
    }

    public IReadOnlyList<PeerInfo> GetPeers() =>
        State != ConnectionState.Connected
            ? Array.Empty<PeerInfo>()
            : SampleData.Peers.Select(p => p.Settings != null && _peerSettings.TryGetValue(p.Id, out var s)
                ? p with { Settings = s }
                : p).ToArray();

    public void SetPeerSettings(string peerId, PeerSettings settings) => _peerSettings[peerId] = settings;

    public string MeshCode => SampleData.MeshCode;

    public bool IsHosting { get; private set; }

    public void SetHosting(bool hosting) => IsHosting = hosting;
}

/// <summary>
/// Stands in for the simulator link: Connect connects on the next Poll. While connected it holds the
/// sample user and simulator aircraft and the sample objects; while the session is connected, the
/// sample network aircraft too; played-back aircraft always.
/// </summary>
public sealed class FakeSimulatorLink(INetworkSession network) : ISimulatorLink
{
    private readonly HashSet<string> _tracked = [];
    private readonly HashSet<string> _ignored = [];
    private readonly Dictionary<string, int> _heightOffsets = new();
    private readonly Dictionary<string, AircraftInfo> _recorded = new();
    private readonly Dictionary<string, bool> _broadcast = new();
    private readonly HashSet<string> _ignoredOwners = [];
    private readonly HashSet<string> _ignoredModels = [];

    public ConnectionState State { get; private set; }

    public string SimulatorName => "Microsoft Flight Simulator 2020";

    public void Connect()
    {
        if (State == ConnectionState.Disconnected) State = ConnectionState.Connecting;
    }

    public void Poll()
    {
        if (State == ConnectionState.Connecting) State = ConnectionState.Connected;
    }

    /// <summary>Disconnects.</summary>
    public void Reset() => State = ConnectionState.Disconnected;

    public IReadOnlyList<AircraftInfo> GetAircraft()
    {
        var all = new List<AircraftInfo>();
        if (State == ConnectionState.Connected) all.AddRange(SampleData.SimulatorAircraft);
        if (network is { State: ConnectionState.Connected, Current: { } joined })
            all.AddRange(SampleData.NetworkAircraft.Select(a => a with { Hub = joined.Name }));
        all.AddRange(_recorded.Values);
        return all.Select(a => a with { IsTracked = _tracked.Contains(a.Id), IsIgnored = _ignored.Contains(a.Id) }).ToArray();
    }

    public void SetTracked(string aircraftId, bool tracked)
    {
        if (tracked) _tracked.Add(aircraftId);
        else _tracked.Remove(aircraftId);
    }

    public void SetIgnored(string aircraftId, bool ignored)
    {
        if (ignored) _ignored.Add(aircraftId);
        else _ignored.Remove(aircraftId);
    }

    public int GetHeightOffset(string model) => _heightOffsets.GetValueOrDefault(model);

    public void SetHeightOffset(string model, int centimetres) => _heightOffsets[model] = centimetres;

    /// <summary>Compares the requested model with the one shown, word by word against the sample models.</summary>
    public MatchExplanation ExplainMatch(string aircraftId)
    {
        var aircraft = GetAircraft().First(a => a.Id == aircraftId);
        var requested = SampleData.Models.FirstOrDefault(m => m.Title == aircraft.OriginalModel);
        var matched = SampleData.Models.FirstOrDefault(m => m.Title == aircraft.Model);
        var rule = SampleData.Rules.FirstOrDefault(r => r.Original == aircraft.OriginalModel);
        var outcome = aircraft.Model.Length == 0 ? "No match"
            : aircraft.Model == aircraft.OriginalModel ? "Exact match" : "Substituted";
        var note = rule != null ? $"Matching rule: {rule.Original} → {rule.Substitute}"
            : aircraft.Model.Length == 0 ? "No installed model is close enough." : "The requested model is installed.";
        ExplainRow[] rows =
        [
            new("Title", aircraft.OriginalModel, aircraft.Model, rule != null || aircraft.Model.Length == 0),
            new("Type", requested?.Type ?? "", matched?.Type ?? "", rule == null && requested?.Type != matched?.Type),
            new("Variation", requested?.Variation ?? "", matched?.Variation ?? ""),
        ];
        string[] steps =
        [
            $"Looked for '{aircraft.OriginalModel}' among {SampleData.Models.Count} installed models",
            rule != null ? "Applied the matching rule" : "No matching rule",
            $"Result: {outcome}",
        ];
        var report = string.Join(Environment.NewLine,
            [$"{aircraft.Callsign}: {outcome}", note, .. rows.Select(r => $"{r.Attribute}: {r.Requested} / {r.Matched}"), .. steps]);
        return new MatchExplanation(aircraft.Callsign, outcome, note, rows, steps, aircraft.Owner, report);
    }

    public void ShowRecorded(AircraftInfo aircraft) => _recorded[aircraft.Id] = aircraft;

    public void RemoveRecorded(string aircraftId) => _recorded.Remove(aircraftId);

    public IReadOnlyList<SceneObjectInfo> GetObjects() =>
        State != ConnectionState.Connected
            ? Array.Empty<SceneObjectInfo>()
            : SampleData.Objects.Select(o => o with
            {
                Broadcast = _broadcast.GetValueOrDefault(o.Id, o.Broadcast),
                OwnerIgnored = o.Owner.Length > 0 && _ignoredOwners.Contains(o.Owner),
                ModelIgnored = _ignoredModels.Contains(o.TechnicalName),
            }).ToArray();

    /// <summary>Only unowned objects can be broadcast; others are left as they are.</summary>
    public void SetBroadcast(string objectId, bool broadcast)
    {
        if (SampleData.Objects.Any(o => o.Id == objectId && o.Owner.Length == 0)) _broadcast[objectId] = broadcast;
    }

    public void SetOwnerIgnored(string owner, bool ignored)
    {
        if (ignored) _ignoredOwners.Add(owner);
        else _ignoredOwners.Remove(owner);
    }

    /// <summary>Objects are ignored by technical name.</summary>
    public void SetModelIgnored(string model, bool ignored)
    {
        if (ignored) _ignoredModels.Add(model);
        else _ignoredModels.Remove(model);
    }

    /// <summary>Key combinations waiting to be taken, as the simulator would report them.</summary>
    public Queue<string> PressedKeys { get; } = new();

    /// <summary>The shortcut actions run, in order.</summary>
    public List<ShortcutAction> ShortcutsRun { get; } = [];

    public IReadOnlyList<string> TakePressedKeys()
    {
        var keys = PressedKeys.ToArray();
        PressedKeys.Clear();
        return keys;
    }

    public void RunShortcut(ShortcutAction action) => ShortcutsRun.Add(action);
}

/// <summary>Stands in for the engine's model matching table: the sample rules and models, changed in memory.</summary>
public sealed class FakeModelCatalog : IModelCatalog
{
    private readonly List<ModelRule> _rules = SampleData.Rules.ToList();

    public IEnumerable<ModelRule> GetRules() => _rules.ToArray();

    public string ScanStatus => $"{SampleData.Models.Count} models found by the last scan";

    public IReadOnlyList<ModelInfo> GetModels() => SampleData.Models;

    public Task<ModelInfo?> GetCurrentAsync(ModelTarget target)
    {
        var rule = _rules.FirstOrDefault(r => r.Original == target.Original);
        return Task.FromResult(rule == null ? null : SampleData.Models.FirstOrDefault(m => m.Title == rule.Substitute));
    }

    /// <summary>
    /// The new rule is the user's, in place of the user's earlier one; it goes before a default
    /// rule for the same original, which it hides until the user's rule is removed.
    /// </summary>
    public void SetSubstitute(ModelTarget target, string model)
    {
        var at = _rules.FindIndex(r => r.Original == target.Original);
        _rules.RemoveAll(r => r.Original == target.Original && !r.IsDefault);
        var rule = new ModelRule(target.Original, model, false);
        if (at < 0) _rules.Add(rule);
        else _rules.Insert(at, rule);
    }

    /// <summary>Removes the user's rule; default rules stay.</summary>
    public void ClearSubstitute(ModelTarget target) =>
        _rules.RemoveAll(r => r.Original == target.Original && !r.IsDefault);
}

/// <summary>
/// Stands in for the desktop where there is no window (tests): records what was opened and answers
/// each picker with the answer queued for it.
/// </summary>
public sealed class FakePlatform : IPlatform
{
    public List<string> OpenedUrls { get; } = [];

    public List<string> OpenedFiles { get; } = [];

    /// <summary>The next folder picker's answer; taken by it.</summary>
    public string? NextFolder { get; set; }

    public IReadOnlyList<string> NextFiles { get; set; } = [];

    public string? NextSaveFile { get; set; }

    public void OpenUrl(string url) => OpenedUrls.Add(url);

    public void OpenFile(string path) => OpenedFiles.Add(path);

    public Task<string?> PickFolderAsync(string title)
    {
        var folder = NextFolder;
        NextFolder = null;
        return Task.FromResult(folder);
    }

    public Task<IReadOnlyList<string>> PickFilesAsync(string title, bool allowMultiple, IReadOnlyList<string> patterns)
    {
        var files = NextFiles;
        NextFiles = [];
        return Task.FromResult(files);
    }

    public Task<string?> PickSaveFileAsync(string title, string suggestedName)
    {
        var file = NextSaveFile;
        NextSaveFile = null;
        return Task.FromResult(file);
    }
}
