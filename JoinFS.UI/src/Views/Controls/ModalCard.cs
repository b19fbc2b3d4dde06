/*
 * Registers four styled properties on a ContentControl: a title, a close command, whether to show
 * close, and footer content. Each CLR property reads and writes its registered property through
 * GetValue and SetValue, so styles and bindings can set them too.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;

namespace JoinFS.UI.Views.Controls;

/// <summary>
/// The card of an overlay: title with a close button, the content, and an optional footer (usually
/// a StackPanel.footer of buttons). Template in Styles/Controls.axaml.
/// </summary>
public class ModalCard : ContentControl
{
    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<ModalCard, string?>(nameof(Title));

    public static readonly StyledProperty<ICommand?> CloseCommandProperty =
        AvaloniaProperty.Register<ModalCard, ICommand?>(nameof(CloseCommand));

    /// <summary>
    /// Unlike the other three properties, ShowClose defaults to true, so it only changes when a
    /// view sets it to false.
    /// </summary>
    public static readonly StyledProperty<bool> ShowCloseProperty =
        AvaloniaProperty.Register<ModalCard, bool>(nameof(ShowClose), defaultValue: true);

    /// <summary>
    /// Footer is typed as object, so it can hold any content, such as a panel of buttons, alongside
    /// the card's own Content.
    /// </summary>
    public static readonly StyledProperty<object?> FooterProperty =
        AvaloniaProperty.Register<ModalCard, object?>(nameof(Footer));

    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public ICommand? CloseCommand
    {
        get => GetValue(CloseCommandProperty);
        set => SetValue(CloseCommandProperty, value);
    }

    public bool ShowClose
    {
        get => GetValue(ShowCloseProperty);
        set => SetValue(ShowCloseProperty, value);
    }

    public object? Footer
    {
        get => GetValue(FooterProperty);
        set => SetValue(FooterProperty, value);
    }
}
