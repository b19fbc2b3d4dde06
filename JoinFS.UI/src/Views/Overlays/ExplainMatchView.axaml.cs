using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

/// <summary>Code-behind only loads the markup; everything shown comes from ExplainMatchViewModel.</summary>
public partial class ExplainMatchView : UserControl
{
    public ExplainMatchView()
    {
        InitializeComponent();
    }
}
