/*
 * Builds the Avalonia controls for the settings lists in code: a label/value row with an edit
 * link, a variable-file entry with a badge and a remove link, and the panel that stacks them. Each
 * row takes its data from named bindings on its DataContext, such as Label, Path or RemoveCommand,
 * so one builder serves every item. Caption text from TExtension goes through SetLocalized.
 * Brushes use dynamic resources, so they follow resource changes after the control is built.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using JoinFS.UI.Localization;

namespace JoinFS.UI.Views.Tabs;

public partial class SettingsView : UserControl
{
    /// <summary>One line with label and value, with an edit link on the right.</summary>
    private static Border InfoRow(IServiceProvider services)
    {
        var label = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        label.Bind(TextBlock.TextProperty, new Binding("Label"));

        var value = new TextBlock { Classes = { "mono" }, FontSize = 12 };
        value.Bind(TextBlock.TextProperty, new Binding("Value"));
        // The ! indexer links the foreground to the resource key instead of copying the brush
        // once, so a later change to Muted2Brush recolours the value text.
        value[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Muted2Brush");

        var edit = new Button { Classes = { "link", "strong" }, Margin = new Thickness(14, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        // Column 1 is the Auto column, so the link takes only its own width and the label/value
        // stack in column 0 gets the rest.
        Grid.SetColumn(edit, 1);
        edit.Bind(Button.CommandProperty, new Binding("EditCommand"));
        SetLocalized(edit, ContentControl.ContentProperty, new TExtension("Edit…").ProvideValue(services));

        var row = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(0, 9, 0, 9),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Children =
                {
                    new StackPanel { Children = { label, value } },
                    edit,
                }
            }
        };
        row[!Border.BorderBrushProperty] = new DynamicResourceExtension("BorderSoftBrush");
        return row;
    }

    /// <summary>A list entry: name with a "BUILT-IN" badge, its path, and a remove link on the right.</summary>
    private static Border VariableFileRow(IServiceProvider services)
    {
        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));

        var badgeText = new TextBlock();
        SetLocalized(badgeText, TextBlock.TextProperty, new TExtension("BUILT-IN").ProvideValue(services));

        var badge = new Border { Classes = { "badge" }, VerticalAlignment = VerticalAlignment.Center, Child = badgeText };
        // The badge shows only while IsBuiltIn is true.
        badge.Bind(Visual.IsVisibleProperty, new Binding("IsBuiltIn"));

        var title = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { name, badge } };
        Grid.SetColumn(title, 0);

        var path = new TextBlock { Classes = { "mono" }, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
        Grid.SetColumn(path, 1);
        path.Bind(TextBlock.TextProperty, new Binding("Path"));
        path[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("MutedBrush");

        var remove = new Button { Classes = { "link", "danger" } };
        Grid.SetColumn(remove, 2);
        // The remove link is hidden rather than disabled when CanRemove is false, so its column
        // stays empty.
        remove.Bind(Visual.IsVisibleProperty, new Binding("CanRemove"));
        remove.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
        SetLocalized(remove, ContentControl.ContentProperty, new TExtension("Remove").ProvideValue(services));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,64"),
            ColumnSpacing = 12,
            Children = { title, path, remove }
        };
        // This attached value is inherited, so every text in the grid uses 12.5 unless it sets its
        // own size.
        TextElement.SetFontSize(grid, 12.5);

        var row = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(12, 8, 12, 8),
            Child = grid
        };
        row[!Border.BorderBrushProperty] = new DynamicResourceExtension("BorderSoftBrush");
        return row;
    }

    /// <summary>The panel that stacks the rows.</summary>
    private static StackPanel RowsPanel(IServiceProvider services)
    {
        var panel = new StackPanel();
        // Template priority lets a local value set on the panel later override the 12 spacing.
        panel.SetValue(StackPanel.SpacingProperty, 12d, BindingPriority.Template);
        return panel;
    }

    private static void SetLocalized(AvaloniaObject target, AvaloniaProperty property, object? value)
    {
        // A binding keeps the property live. Any other value, null included, is set once as a
        // plain local value.
        if (value is IBinding binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
