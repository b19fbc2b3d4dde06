using Avalonia.Controls;

namespace JoinFS.UI.Views.Tabs;

public partial class SessionView : UserControl
{ 
public SessionView()
{
    InitializeComponent(true);
}
}
