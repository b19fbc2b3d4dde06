/*
 * Avalonia control code-behind; its layout comes from paired XAML.
 */
using Avalonia.Controls;

namespace JoinFS.UI.Views.Tabs;

public partial class ObjectsView : UserControl
{
    public ObjectsView()
    {
        // Loads the XAML-defined control tree.
        InitializeComponent();
    }
}
