using System;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using JoinFS.UI.Localization;
using JoinFS.UI.Services;

namespace JoinFS.UI.ViewModels.Overlays;

public enum ConfirmChoice { Yes, No, Cancel }

/// <summary>The onboarding wizard's steps, in order.</summary>
public enum OnboardingStep { Welcome, Simulator, Hubs }

/// <summary>A hub in onboarding's picker, kept and updated in place across refreshes.</summary>
public sealed partial class OnboardingHubRow : ObservableObject
{
    public OnboardingHubRow(HubInfo hub) => _hub = hub;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Name), nameof(Status), nameof(Users), nameof(Aircraft))]
    private HubInfo _hub;

    public string Name => Hub.Name;
    public HubStatus Status => Hub.Status;
    public int Users => Hub.Users;
    public int Aircraft => Hub.Aircraft;

    public void Update(HubInfo hub) => Hub = hub;
}

public static class XPlaneFolderText
{
    public static string NotAnInstall => Loc.T("This folder is not an X-Plane installation.");

    /// <summary>Paths are the same when they differ only in case or a trailing separator.</summary>
    public static bool Same(string a, string b) =>
        string.Equals(Trim(a), Trim(b), StringComparison.OrdinalIgnoreCase);

    private static string Trim(string path) =>
        path.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, '\\');
}
