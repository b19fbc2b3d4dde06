using Avalonia.Controls;
using Avalonia.Input;
using JoinFS.UI.ViewModels;

namespace JoinFS.UI.Views;

/// <summary>
/// Shows ExpandedView, or CollapsedView while the window is narrower than <see cref="CollapseWidth"/>,
/// with the current overlay above either. A click on the backdrop around an overlay dismisses it.
/// </summary>
public partial class MainWindow : Window
{
    private const double CollapseWidth = 760;

    public MainWindow()
    {
        InitializeComponent();
        Backdrop.PointerPressed += (_, e) =>
        {
            // Clicks inside the overlay reach the backdrop too; only those outside it dismiss.
            if (ReferenceEquals(e.Source, Backdrop) && DataContext is MainViewModel vm)
                vm.DismissOverlayCommand.Execute(null);
        };
        SizeChanged += (_, e) =>
        {
            var narrow = e.NewSize.Width < CollapseWidth;
            Collapsed.IsVisible = narrow;
            Expanded.IsVisible = !narrow;
        };
    }
}
