/*
 * Builds one settings row: a label over a text box, both bound by property path to whatever data
 * context the row inherits.
 */
using Avalonia.Controls;
using Avalonia.Data;

namespace JoinFS.UI.Views.Tabs;

public partial class SettingsView : UserControl
{
    private static Control BuildSettingField()
    {
        var panel = new StackPanel { Spacing = 6d };

        var label = new TextBlock();
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.Classes.Add("label");
        panel.Children.Add(label);

        var input = new TextBox();
        // TextBox.Text binds two-way by default, so typed edits flow back to Value.
        input.Bind(TextBox.TextProperty, new Binding("Value"));
        input.Bind(TextBox.WatermarkProperty, new Binding("Watermark"));
        panel.Children.Add(input);

        return panel;
    }
}
