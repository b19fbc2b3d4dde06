using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;

namespace JoinFS.UI.Views.Controls;

/// <summary>
/// A round node button of the connector bar with its title beneath (template in Styles/Controls.axaml).
/// ClickCommand and StateText come from the DataContext's node (its Command and StateText) unless a
/// view sets them; the node's IsConnected and IsConnecting show as the classes connected and connecting.
/// </summary>
public class ConnectorNode : TemplatedControl
{
    public static readonly StyledProperty<Geometry?> IconProperty =
        AvaloniaProperty.Register<ConnectorNode, Geometry?>(nameof(Icon));

    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<ConnectorNode, string?>(nameof(Title));

    public static readonly StyledProperty<string?> ButtonTipProperty =
        AvaloniaProperty.Register<ConnectorNode, string?>(nameof(ButtonTip));

    public static readonly StyledProperty<ICommand?> ClickCommandProperty =
        AvaloniaProperty.Register<ConnectorNode, ICommand?>(nameof(ClickCommand));

    public static readonly StyledProperty<string?> StateTextProperty =
        AvaloniaProperty.Register<ConnectorNode, string?>(nameof(StateText));

    public ConnectorNode()
    {
        // Bindings a view's own ClickCommand or StateText replace.
        Bind(ClickCommandProperty, new Binding("Command"));
        Bind(StateTextProperty, new Binding("StateText"));
        this.BindClass("connected", new Binding("IsConnected"), null!);
        this.BindClass("connecting", new Binding("IsConnecting"), null!);
    }

    public Geometry? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string? ButtonTip
    {
        get => GetValue(ButtonTipProperty);
        set => SetValue(ButtonTipProperty, value);
    }

    public ICommand? ClickCommand
    {
        get => GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }

    public string? StateText
    {
        get => GetValue(StateTextProperty);
        set => SetValue(StateTextProperty, value);
    }
}
