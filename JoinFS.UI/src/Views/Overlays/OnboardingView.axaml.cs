using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

public partial class OnboardingView : UserControl
{
    public OnboardingView() => InitializeComponent();
}
