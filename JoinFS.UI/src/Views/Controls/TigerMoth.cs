using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace JoinFS.UI.Views.Controls;

/// <summary>
/// The logo: a biplane seen from the front, drawn on a 60 × 60 grid and scaled to fit. The body
/// (fuselage, fin) takes BodyBrush; wings, struts, propeller and wheels take WingsBrush.
/// </summary>
public class TigerMoth : Control
{
    public static readonly StyledProperty<IBrush?> BodyBrushProperty =
        AvaloniaProperty.Register<TigerMoth, IBrush?>(nameof(BodyBrush));

    public static readonly StyledProperty<IBrush?> WingsBrushProperty =
        AvaloniaProperty.Register<TigerMoth, IBrush?>(nameof(WingsBrush));

    private const double Grid = 60;

    static TigerMoth()
    {
        AffectsRender<TigerMoth>(BodyBrushProperty, WingsBrushProperty);
    }

    public IBrush? BodyBrush
    {
        get => GetValue(BodyBrushProperty);
        set => SetValue(BodyBrushProperty, value);
    }

    public IBrush? WingsBrush
    {
        get => GetValue(WingsBrushProperty);
        set => SetValue(WingsBrushProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize) =>
        new(Math.Min(Grid, availableSize.Width), Math.Min(Grid, availableSize.Height));

    public override void Render(DrawingContext context)
    {
        var size = Bounds.Size;
        var scale = Math.Min(size.Width, size.Height) / Grid;
        var offset = new Vector((size.Width - Grid * scale) / 2, (size.Height - Grid * scale) / 2);
        using var _ = context.PushTransform(Matrix.CreateScale(scale, scale) * Matrix.CreateTranslation(offset));

        var body = BodyBrush;
        var wings = WingsBrush;
        var gear = new Pen(wings, 2);

        context.DrawRectangle(body, null, new Rect(28.5, 5, 3, 10), 1.5, 1.5);          // fin
        context.DrawLine(gear, new Point(25, 37), new Point(20, 48));                   // landing gear
        context.DrawLine(gear, new Point(35, 37), new Point(40, 48));
        context.DrawEllipse(wings, null, new Point(20, 49), 3.5, 3.5);                  // wheels
        context.DrawEllipse(wings, null, new Point(40, 49), 3.5, 3.5);
        context.DrawRectangle(wings, null, new Rect(3, 14, 54, 6), 3, 3);               // upper wing
        context.DrawRectangle(wings, null, new Rect(7, 34, 46, 5), 2.5, 2.5);           // lower wing
        context.DrawRectangle(wings, null, new Rect(13, 19, 2, 16));                   // struts
        context.DrawRectangle(wings, null, new Rect(45, 19, 2, 16));
        context.DrawEllipse(body, null, new Point(30, 30), 7.5, 8.5);                   // fuselage
        context.DrawRectangle(wings, null, new Rect(28.9, 18.5, 2.2, 23), 1.1, 1.1);    // propeller
        context.DrawEllipse(wings, null, new Point(30, 30), 2.5, 2.5);                  // spinner
    }
}
