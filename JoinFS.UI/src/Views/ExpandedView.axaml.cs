/*
 * Avalonia user control whose constructor only builds its markup-defined layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using JoinFS.UI.ViewModels;
using JoinFS.UI.Views.Controls;

namespace JoinFS.UI.Views;

public partial class ExpandedView : UserControl
{
    public ExpandedView()
    {
        // Named child controls are reachable only after this call.
        InitializeComponent();
    }
}
