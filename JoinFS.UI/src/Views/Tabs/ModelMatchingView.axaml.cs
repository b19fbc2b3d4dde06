/*
 * Code-behind for an Avalonia user control whose constructor loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace JoinFS.UI.Views.Tabs;

public partial class ModelMatchingView : UserControl
{
    public ModelMatchingView()
    {
        InitializeComponent();
    }
}
