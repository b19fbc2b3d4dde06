/*
 * Code-behind for an Avalonia user control that only loads its markup-declared layout.
 */
using Avalonia.Controls;
namespace JoinFS.UI.Views.Tabs;

public partial class AircraftView : UserControl
{
    public AircraftView()
    {
        InitializeComponent();
    }
}
