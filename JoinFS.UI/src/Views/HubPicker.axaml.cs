using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using JoinFS.UI.ViewModels;

namespace JoinFS.UI.Views;

public partial class HubPicker : UserControl {

    public static readonly StyledProperty<bool> IsOpenProperty =
        AvaloniaProperty.Register<HubPicker, bool>(nameof(IsOpen), defaultValue: false);

    /// <summary>
    /// Null whenever DataContext is not a MainViewModel; the filter then matches nothing and
    /// leaving the box restores nothing.
    /// </summary>
    private AddressBookViewModel Book => (DataContext as MainViewModel)?.AddressBook;

    /// <summary>
    /// Whether the box's dropdown is currently open.
    /// </summary>
    public bool IsOpen {
        get => GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public HubPicker() {
        InitializeComponent();
        // With MinimumPrefixLength 0 and FilterMode Custom, this runs for empty text too, so
        // whether a click shows the full list depends on Offers.
        Box.ItemFilter = (text, item) =>
            item is AddressBookRow row
            && Book is { } book
            && book.Offers(row, text);
        // Picking a row puts its Name into the text; anything that is not a row puts an empty
        // string.
        Box.ItemSelector = (_, item) => (item as AddressBookRow)?.Name ?? "";

        // A click on the box opens the dropdown, even over the previous pick's text.
        Box.AddHandler(InputElement.PointerPressedEvent, (_, _) => Box.IsDropDownOpen = true,
            RoutingStrategies.Tunnel);

        // Every gotten focus selects the visible text, so typing replaces it.
        // The dispatcher re-selects AFTER the event settles.
        Box.GotFocus += (_, e) => {
            if (e.Source is TextBox tb) Dispatcher.UIThread.Post(tb.SelectAll);
        };

        // Focus moving into the open dropdown (a click on a row) is not leaving the box.
        Box.LostFocus += (_, _) => {
            if (!Box.IsDropDownOpen) Book?.RestoreText();
        };
    }

    protected override void OnLoaded(RoutedEventArgs e) {
        base.OnLoaded(e);
        // IsOpen mirrors the dropdown state and is set only by these two events.
        Box.DropDownOpened += (_, _) => IsOpen = true;
        Box.DropDownClosed += (_, _) => IsOpen = false;
    }
}
