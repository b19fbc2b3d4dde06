using global::Avalonia.Collections;
using JoinFS.UI.Localization;
using global::Avalonia;
using global::Avalonia.Input;
using global::Avalonia.Layout;
using global::Avalonia.Media;


namespace JoinFS.UI.Views.Overlays
{
    /// <summary>
    /// Code-behind only loads the XAML; all state and commands come from the VariablesOverlayViewModel
    /// bound as DataContext.
    /// </summary>
    public partial class VariablesView : global::Avalonia.Controls.UserControl
    {
        /// <summary>
        /// Passing true loads the XAML, which builds the visual tree.
        /// </summary>
        public VariablesView() => InitializeComponent(true);
    }
}
