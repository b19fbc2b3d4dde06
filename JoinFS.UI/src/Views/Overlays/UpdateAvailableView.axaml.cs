using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

public partial class UpdateAvailableView : UserControl
{
    public UpdateAvailableView() => InitializeComponent();
}
