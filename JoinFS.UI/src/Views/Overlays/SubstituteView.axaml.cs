using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

/// <summary>
/// The Substitute Model tool: declares a model as replaced by a chosen
/// type and variation, or keeps the original.
/// A thin view over <see cref="SubstituteViewModel"/>.
/// </summary>
public partial class SubstituteView : UserControl
{
    /// <summary>
    /// The layout, bindings and commands all live in the XAML and its SubstituteViewModel.
    /// </summary>
    public SubstituteView() => InitializeComponent();
}
