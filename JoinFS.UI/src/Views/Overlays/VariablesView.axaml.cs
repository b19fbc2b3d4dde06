using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays
{
    /// <summary>
    /// Code-behind only loads the XAML; all state and commands come from the VariablesOverlayViewModel
    /// bound as DataContext.
    /// </summary>
    public partial class VariablesView : UserControl
    {
        /// <summary>
        /// Passing true loads the XAML, which builds the visual tree.
        /// </summary>
        public VariablesView() => InitializeComponent(true);
    }
}
