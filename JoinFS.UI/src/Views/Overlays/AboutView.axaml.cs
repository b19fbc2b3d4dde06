/*
 * Code-behind for an Avalonia user control that only loads its markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Markup.Xaml;

namespace JoinFS.UI.Views.Overlays;

public partial class AboutView : UserControl
{
    /// <summary>
    /// Builds the control from its XAML.
    /// </summary>
    public AboutView() => InitializeComponent();
}
