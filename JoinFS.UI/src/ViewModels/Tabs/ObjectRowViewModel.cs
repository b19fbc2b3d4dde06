using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Tabs;

/// <summary>
/// One simulator object. Its three ticks go to the simulator, and the row shows what the
/// simulator then reports: only an unowned object can be broadcast, and only an owned one can have
/// its owner or model ignored.
/// </summary>
public sealed partial class ObjectRowViewModel : ObservableObject
{
    private readonly ObjectsViewModel _owner;
    private SceneObjectInfo _info;

    [ObservableProperty] private bool _expanded;

    public ObjectRowViewModel(SceneObjectInfo info, ObjectsViewModel owner)
    {
        _info = info;
        _owner = owner;
        Actions = [new ActionLink(Loc.T("Substitute…"), new AsyncRelayCommand(() => owner.OpenSubstituteAsync(this)))];
    }

    public string Id => _info.Id;
    public string Title => _info.Title;
    /// <summary>The object's model; ignoring and substituting go by it.</summary>
    public string TechName => _info.TechnicalName;
    public string Kind => _info.Kind;
    public string Owner => _info.Owner;
    public double Latitude => _info.Latitude;
    public double Longitude => _info.Longitude;
    public string LatText => Latitude.ToString("0.0000");
    public string LonText => Longitude.ToString("0.0000");

    public bool IsUnowned => Owner.Length == 0;
    public bool HasOwner => !IsUnowned;
    public bool IsIgnored => _info.OwnerIgnored || _info.ModelIgnored;

    public string AccessibleName => $"{Title}, {Kind}";

    public bool Broadcast
    {
        get => _info.Broadcast;
        set => _owner.SetBroadcast(this, value);
    }

    public string BroadcastLabel => Loc.F("Broadcast {0}", Title);

    public bool IgnoreOwner
    {
        get => _info.OwnerIgnored;
        set => _owner.SetOwnerIgnored(this, value);
    }

    public string IgnoreOwnerLabel => Loc.F("Ignore owner {0}", Owner);

    public bool IgnoreModel
    {
        get => _info.ModelIgnored;
        set => _owner.SetModelIgnored(this, value);
    }

    public string IgnoreModelLabel => Loc.F("Ignore model {0}", TechName);

    public IReadOnlyList<ActionLink> Actions { get; }

    [RelayCommand]
    private void ToggleExpanded() => _owner.Toggle(this);

    /// <summary>Takes what the simulator now reports; every shown value may have changed.</summary>
    public void Update(SceneObjectInfo info)
    {
        if (info == _info) return;
        _info = info;
        OnPropertyChanged(string.Empty);
    }
}
