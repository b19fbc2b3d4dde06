/*
 * Avalonia user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace JoinFS.UI.Views.Overlays;

public partial class ConfirmView : UserControl {
    public ConfirmView() => InitializeComponent();
}
