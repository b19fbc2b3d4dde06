using Avalonia.Controls;
using Avalonia.Threading;
using JoinFS.UI.ViewModels.Tabs;

namespace JoinFS.UI.Views.Tabs;

public partial class MonitorView : UserControl {
    public MonitorView() {
        InitializeComponent();
        // Follow runs on every DataContext change, so handlers from earlier view models stay
        // subscribed.
        DataContextChanged += (_, _) => Follow();
    }

    private void Follow() {
        if (DataContext is not MonitorViewModel vm) return;
        // Posting at Loaded priority scrolls after layout has measured the new line; scrolling
        // immediately would stop short of it.
        vm.LogLines.CollectionChanged += (_, _) => Dispatcher.UIThread.Post(() => LogScroll.ScrollToEnd(), DispatcherPriority.Loaded);
        Dispatcher.UIThread.Post(() => LogScroll.ScrollToEnd(), DispatcherPriority.Loaded);
    }
}
