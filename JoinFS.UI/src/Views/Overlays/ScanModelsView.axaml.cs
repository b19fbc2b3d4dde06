/*
 * Code-behind for an Avalonia user control whose constructor just loads its XAML-defined layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using JoinFS.UI.Services;
using JoinFS.UI.ViewModels;
using JoinFS.UI.ViewModels.Overlays;

namespace JoinFS.UI.Views.Overlays;

public partial class ScanModelsView : UserControl
{
    public ScanModelsView()
    {
        // Builds the controls declared in the paired XAML; they do not exist before this call.
        InitializeComponent();
    }
}
