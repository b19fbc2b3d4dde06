using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Net.Http;
using System.Text.Json;
using static System.Math;

namespace JoinFS.UI.Models
{
    /// <summary>
    /// Positional record properties are init-only, so change a setting by copying with a
    /// with-expression.
    /// </summary>
    public sealed record PeerSettings(bool CockpitEntry, bool HandOverControls, bool MultipleObjects, bool IsSaved, bool IsIgnored);
}

namespace JoinFS.UI.Models
{
    /// <summary>
    /// Markers compare by value across all five fields, not by Id alone.
    /// </summary>
    public sealed record MapMarker(string Id, string Callsign, double Latitude, double Longitude, int Heading);
}
