using System.Collections.Specialized;
using Avalonia.Controls;
using Avalonia.Threading;
using JoinFS.UI.ViewModels.Tabs;

namespace JoinFS.UI.Views.Tabs;

public partial class MonitorView : UserControl {
    private MonitorViewModel? _followed;

    public MonitorView() {
        InitializeComponent();
        // Follow runs on every DataContext change and moves the handler from the view model
        // followed so far to the new one.
        DataContextChanged += (_, _) => Follow();
    }

    private void Follow() {
        if (_followed is not null) _followed.LogLines.CollectionChanged -= ScrollToNewest;
        _followed = DataContext as MonitorViewModel;
        if (_followed is null) return;
        _followed.LogLines.CollectionChanged += ScrollToNewest;
        Dispatcher.UIThread.Post(() => LogScroll.ScrollToEnd(), DispatcherPriority.Loaded);
    }

    // Posting at Loaded priority scrolls after layout has measured the new line; scrolling
    // immediately would stop short of it.
    private void ScrollToNewest(object? sender, NotifyCollectionChangedEventArgs e) => Dispatcher.UIThread.Post(() => LogScroll.ScrollToEnd(), DispatcherPriority.Loaded);
}
