using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

public partial class MessageView : UserControl
{
    public MessageView() => InitializeComponent();
}
