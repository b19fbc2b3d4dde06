using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.VisualTree;
using JoinFS.UI.ViewModels.Tabs;

namespace JoinFS.UI.Views.Tabs
{
    /// <summary>
    /// The Hubs tab: a card-table of public hubs plus a "Create Your Own Mesh"
    /// form. Each row in the card-table has a click-to-expand chevron that
    /// reveals the hub's info and actions inline (accordion) so the table
    /// context stays visible while drilling in. Double-clicking a row joins it.
    /// </summary>
    public partial class HubsView : UserControl
    {
        public HubsView()
        {
            InitializeComponent();
            // Tunnel routing lets this handler see the press before the row button does, so a
            // double-click can be claimed before the button's own click handling runs.
            AddHandler(InputElement.PointerPressedEvent, OnRowDoubleClick, RoutingStrategies.Tunnel, handledEventsToo: false);
        }

        private async void OnRowDoubleClick(object? sender, PointerPressedEventArgs e)
        {
            if (e.ClickCount != 2 || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                return;

            if (e.Source is not Visual source)
                return;

            // The press usually lands on a TextBlock or icon inside the row. The "rowButton" class
            // check keeps double-clicks on the action links from joining through here.
            var button = source.FindAncestorOfType<Button>(includeSelf: true);
            if (button is null || !button.Classes.Contains("rowButton"))
                return;

            if (button.DataContext is not HubRowViewModel row)
                return;

            // Marking the press handled stops the second click from reaching the row button.
            e.Handled = true;
            await row.JoinOnDoubleClickAsync();
        }
    }
}
