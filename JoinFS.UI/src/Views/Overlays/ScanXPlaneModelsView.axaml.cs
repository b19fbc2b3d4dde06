using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

public partial class ScanXPlaneModelsView : UserControl
{
    public ScanXPlaneModelsView()
    {
        InitializeComponent();
    }
}
