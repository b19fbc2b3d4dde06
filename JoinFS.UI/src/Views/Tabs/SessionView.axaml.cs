#pragma warning disable 1591, 0169, 1573, 0464, 0105, 0114, 108
#nullable enable
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using JoinFS.UI.ViewModels.Tabs;
using JoinFS.UI.Views.Controls;

namespace JoinFS.UI.Views.Tabs;

public partial class SessionView : UserControl
{ 
public SessionView()
{
    InitializeComponent(true);
}
}
