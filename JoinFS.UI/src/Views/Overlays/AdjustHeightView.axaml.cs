/*
 * Avalonia user control whose constructor only loads its paired XAML layout.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

public partial class AdjustHeightView : UserControl
{
    public AdjustHeightView()
    {
        // Builds the controls declared in the markup; without it the view stays empty.
        InitializeComponent();
    }
}
