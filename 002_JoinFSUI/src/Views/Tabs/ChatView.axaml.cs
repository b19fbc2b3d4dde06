using Avalonia.Controls;
using Avalonia.Threading;
using JoinFS.UI.ViewModels.Tabs;

namespace JoinFS.UI.Views.Tabs;

public partial class ChatView : UserControl
{
    public ChatView()
    {
        InitializeComponent();
        // Each DataContext change adds another CollectionChanged handler, and earlier view models
        // stay subscribed.
        DataContextChanged += (_, _) => Follow();
    }

    // Keep the newest message in view, and jump to the bottom when the
    // history first arrives (the layout isn't measured when we're asked to).
    private void Follow()
    {
        if (DataContext is not ChatViewModel vm) return;
        // Posting at Loaded priority defers the scroll until layout has measured the new item;
        // scrolling synchronously here would stop short of the newest message.
        vm.Messages.CollectionChanged += (_, _) =>
            Dispatcher.UIThread.Post(() => MessageScroll.ScrollToEnd(), DispatcherPriority.Loaded);
        Dispatcher.UIThread.Post(() => MessageScroll.ScrollToEnd(), DispatcherPriority.Loaded);
    }
}
