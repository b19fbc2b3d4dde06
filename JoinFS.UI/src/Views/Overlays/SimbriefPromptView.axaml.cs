using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

/// <summary>Asks for the SimBrief username and fetches the plan; see SimbriefPromptViewModel.</summary>
public partial class SimbriefPromptView : UserControl
{
    public SimbriefPromptView() => InitializeComponent();
}
