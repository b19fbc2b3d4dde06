using Avalonia.Controls;

namespace JoinFS.UI.Views.Tabs;

public partial class FlightPlanView : UserControl
{
    /// <summary>Layout and bindings live in the XAML, typed to FlightPlanViewModel.</summary>
    public FlightPlanView() => InitializeComponent();
}
