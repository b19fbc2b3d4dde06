/*
 * Avalonia user control whose constructor loads the layout declared in its XAML markup.
 */
using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

public partial class InstallXPlanePluginView : UserControl
{
    public InstallXPlanePluginView()
    {
        this.InitializeComponent();
    }
}
