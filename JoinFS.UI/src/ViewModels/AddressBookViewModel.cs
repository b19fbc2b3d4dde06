using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels;

/// <summary>A choice in the hub picker.</summary>
public sealed record AddressBookRow(string Name, string Detail, JoinTarget Target);

/// <summary>
/// The hub picker's list: bookmarked hubs, recent joins, then the directory's other hubs. Text picks
/// the row of that name, or is read as a mesh code or an address; Chosen is what the network node joins.
/// </summary>
public sealed partial class AddressBookViewModel : ObservableObject
{
    private const int RecentCount = 5;
    private static readonly Regex MeshCodePattern = new("^[A-Z0-9]{4}-[A-Z0-9]{4}$", RegexOptions.IgnoreCase);

    private readonly IHubDirectory _hubs;
    private readonly ISettingsStore _settings;

    public AddressBookViewModel(IHubDirectory hubs, ISettingsStore settings)
    {
        _hubs = hubs;
        _settings = settings;
        Refresh();
        // The last join is the choice at start.
        if (settings.Load().Recent.FirstOrDefault() is { } last) Choose(last);
    }

    public ObservableCollection<AddressBookRow> Rows { get; } = new();

    [ObservableProperty] private string _text = "";

    /// <summary>Null until a row is picked or a mesh code or address typed.</summary>
    public JoinTarget? Chosen { get; private set; }

    /// <summary>Text that names nothing leaves the choice as it was.</summary>
    partial void OnTextChanged(string value)
    {
        if (Resolve(value.Trim()) is { } target) Chosen = target;
    }

    private JoinTarget? Resolve(string text)
    {
        if (text.Length == 0) return null;
        if (Rows.FirstOrDefault(r => string.Equals(r.Name, text, StringComparison.CurrentCultureIgnoreCase)) is { } row)
            return row.Target;
        if (MeshCodePattern.IsMatch(text)) return new JoinTarget(JoinKind.Mesh, text.ToUpperInvariant(), text.ToUpperInvariant());
        if (!text.Any(char.IsWhiteSpace) && (text.Contains('.') || text.Contains(':')))
            return new JoinTarget(JoinKind.Address, text, text);
        return null;
    }

    /// <summary>
    /// Empty text, or the picked row's own text, offers every row; otherwise a row is offered when
    /// each typed word is in its name or detail.
    /// </summary>
    public bool Offers(AddressBookRow row, string? text)
    {
        if (string.IsNullOrWhiteSpace(text) || Rows.Any(r => r.Name == text && r.Target == Chosen)) return true;
        return text.Split(' ', StringSplitOptions.RemoveEmptyEntries).All(w =>
            row.Name.Contains(w, StringComparison.CurrentCultureIgnoreCase) ||
            row.Detail.Contains(w, StringComparison.CurrentCultureIgnoreCase));
    }

    /// <summary>Leaving the box shows the current choice again, dropping text that named nothing.</summary>
    public void RestoreText() => Text = Chosen?.Name ?? "";

    public void Choose(JoinTarget target)
    {
        Chosen = target;
        Text = target.Name;
    }

    /// <summary>Makes a joined target the choice and the first recent one.</summary>
    public void Remember(JoinTarget target)
    {
        var settings = _settings.Load();
        settings.Recent.Remove(target);
        settings.Recent.Insert(0, target);
        if (settings.Recent.Count > RecentCount) settings.Recent.RemoveRange(RecentCount, settings.Recent.Count - RecentCount);
        _settings.Save(settings);
        Refresh();
        Choose(target);
    }

    public void Refresh()
    {
        var settings = _settings.Load();
        var hubs = _hubs.GetHubs().Where(h => !h.Ignored).ToDictionary(h => h.Id);
        var rows = new List<AddressBookRow>();
        var added = new HashSet<string>();
        void AddHub(HubInfo hub, string detail)
        {
            if (added.Add(hub.Id)) rows.Add(new AddressBookRow(hub.Name, detail, JoinTarget.ForHub(hub)));
        }
        foreach (var id in settings.Bookmarks)
            if (hubs.TryGetValue(id, out var hub)) AddHub(hub, Loc.T("Bookmark"));
        foreach (var recent in settings.Recent)
        {
            if (recent.Kind == JoinKind.Hub)
            {
                if (hubs.TryGetValue(recent.Value, out var hub)) AddHub(hub, Loc.T("Recent"));
            }
            else if (added.Add(recent.Kind + ":" + recent.Value))
                rows.Add(new AddressBookRow(recent.Name,
                    recent.Kind == JoinKind.Mesh ? Loc.T("Recent mesh") : Loc.T("Recent address"), recent));
        }
        foreach (var hub in hubs.Values.Where(h => h.CanJoin && h.Status != HubStatus.Offline).OrderBy(h => h.Name))
            AddHub(hub, Loc.F("{0} users", hub.Users));
        // The picker's AutoCompleteBox ignores moves within its list, so changed rows are put in afresh.
        if (Rows.SequenceEqual(rows)) return;
        Rows.Clear();
        foreach (var row in rows) Rows.Add(row);
    }
}
