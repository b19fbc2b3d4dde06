using System.Diagnostics.CodeAnalysis;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;

namespace JoinFS.UI.Views.Overlays;

public class AdjustHeightView : UserControl
{
    public AdjustHeightView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Skipping the XAML load lets a caller build the control without loading its markup.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
