using System.Collections.Specialized;
using Avalonia.Controls;
using Avalonia.Threading;
using JoinFS.UI.ViewModels.Tabs;

namespace JoinFS.UI.Views.Tabs;

public partial class ChatView : UserControl
{
    private ChatViewModel? _followed;

    public ChatView()
    {
        InitializeComponent();
        // Each DataContext change moves the CollectionChanged handler from the view model followed
        // so far to the new one.
        DataContextChanged += (_, _) => Follow();
    }

    // Keep the newest message in view, and jump to the bottom when the
    // history first arrives (the layout isn't measured when we're asked to).
    private void Follow()
    {
        if (_followed is not null) _followed.Messages.CollectionChanged -= ScrollToNewest;
        _followed = DataContext as ChatViewModel;
        if (_followed is null) return;
        _followed.Messages.CollectionChanged += ScrollToNewest;
        Dispatcher.UIThread.Post(() => MessageScroll.ScrollToEnd(), DispatcherPriority.Loaded);
    }

    // Posting at Loaded priority defers the scroll until layout has measured the new item;
    // scrolling synchronously here would stop short of the newest message.
    private void ScrollToNewest(object? sender, NotifyCollectionChangedEventArgs e) =>
        Dispatcher.UIThread.Post(() => MessageScroll.ScrollToEnd(), DispatcherPriority.Loaded);
}
